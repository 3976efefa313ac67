/*
 * Holds server settings as one static instance that other code reads through Config.Get, which
 * returns null until Load has run. Load first fills in defaults. It then either writes them to
 * config.xml when the file is absent, or replaces the instance with the one read from the file.
 * XmlSerializer maps each public read/write property to an element, so a new setting needs a
 * public getter and setter to be saved and loaded.
 */
namespace SwordMusketServer;

using System.Threading.Tasks;
using System.Xml.Serialization;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

public class Config {
	const string configFile = "config.xml";
	private static Config _instance;
	public bool UseSMAdmin { get; set; }
	public bool Bleeding { get; set; }
	public bool Healing { get; set; }
	/// <summary>
	/// Total health one agent may gain from bandages, compared with CommonAgentComponent.healed. A
	/// value of 0 stops bandage healing even with Healing on.
	/// </summary>
	public float MaxHealing { get; set; }
	public bool GfMode { get; set; }
	public bool UseNicknames { get; set; }
	public int RLBTickets { get; set; }
	public int RLBTicketLossSlay { get; set; }
	/// <summary>
	/// AntiFooF lets a shot's hit count only when at least this many teammates are near the
	/// shooter.
	/// </summary>
	public int RLBAllyCount { get; set; }
	/// <summary>
	/// AntiFooF multiplies this by 100 for both its search radius and its squared-distance
	/// threshold.
	/// </summary>
	public int RLBAllyRange { get; set; }
	public int RLBEnemyRange { get; set; }
	public int RLBSpawnRangeMin { get; set; }
	public int RLBSpawnRangeMax { get; set; }
	public int RLBCapturePoints { get; set; }
	public bool RLBDynamicCapturePoints { get; set; }
	public int RLBDynCapturePointsMin { get; set; }
	public int RLBDynCapturePointsMax { get; set; }
	public int RLBDynCapturePointsPerSoldier { get; set; }
	public int RLBCaptureTime { get; set; }
	public int RLBDespawnTime { get; set; }
	public int RLBSpawnTime { get; set; }
	public bool RLBBlockFlagTK { get; set; }
	public bool RLBAntiFiC { get; set; }
	public bool AntiFooF { get; set; }
	public bool ClassLimitsOn { get; set; }
	public bool CavOnly { get; set; }
	public int LightsTotal { get; set; }
	public int LightsPercent { get; set; }
	public int SkirmsTotal { get; set; }
	public int SkirmsPercent { get; set; }
	public int ArtilleryTotal { get; set; }
	public int ArtilleryPercent { get; set; }
	public int CavalryTotal { get; set; }
	public int CavalryPercent { get; set; }
	public int SpecialistTotal { get; set; }
	public int SpecialistPercent { get; set; }
	public int GuardTotal { get; set; }
	public int GuardPercent { get; set; }

	public static Config Get() {
		return _instance;
	}

	public static async Task Load() {
		await LoadDefaults();
		if (!System.IO.File.Exists(GetConfigPath())) {
			await LoadDefaults();
			SMUtil.Log("No config file found. Conducting first time setup. Loading defaults.", 0, false, Debug.DebugColor.Green);
			await Serialize();
		} else {
			await Deserialize();
		}
	}
	
	/// <summary>
	/// Each method here returns an already completed Task, so awaiting them runs all work
	/// synchronously.
	/// </summary>
	public static System.Threading.Tasks.Task LoadDefaults() {
		_instance = new Config();
		_instance.UseSMAdmin = true;
		_instance.Bleeding = false;
		_instance.Healing = false;
		_instance.MaxHealing = 0;
		_instance.GfMode = false;
		_instance.UseNicknames = true;
		_instance.RLBTickets = 300;
		_instance.RLBTicketLossSlay = 10;
		_instance.RLBAllyCount = 5;
		_instance.RLBAllyRange = 10;
		_instance.RLBEnemyRange = 10;
		_instance.RLBSpawnRangeMin = 0;
		_instance.RLBSpawnRangeMax = 500;
		_instance.RLBCapturePoints = 20;
		_instance.RLBDynamicCapturePoints = true ;
		_instance.RLBDynCapturePointsMin = 5;
		_instance.RLBDynCapturePointsMax = 20;
		_instance.RLBDynCapturePointsPerSoldier = 1;
		_instance.RLBCaptureTime = 30;
		_instance.RLBDespawnTime = 50;
		_instance.RLBSpawnTime = 20;
		_instance.RLBBlockFlagTK = true;
		_instance.RLBAntiFiC = false;
		_instance.AntiFooF = true;
		_instance.ClassLimitsOn = false;
		_instance.CavOnly = false;
		_instance.LightsTotal = 999;
		_instance.LightsPercent = 100;
		_instance.SkirmsTotal = 999;
		_instance.SkirmsPercent = 100;
		_instance.ArtilleryTotal = 999;
		_instance.ArtilleryPercent = 100;
		_instance.CavalryTotal = 999;
		_instance.CavalryPercent = 100;
		_instance.SpecialistTotal = 999;
		_instance.SpecialistPercent = 100;
		_instance.GuardTotal = 999;
		_instance.GuardPercent = 100;
		return System.Threading.Tasks.Task.CompletedTask;
	}

	/// <summary>
	/// FileMode.Create overwrites any existing file, and the text is written as UTF-16 with
	/// four-space indentation.
	/// </summary>
	public static System.Threading.Tasks.Task Serialize() {
		if (!System.IO.Directory.Exists(SMUtil.GetPluginDir()))
		{
			System.IO.Directory.CreateDirectory(SMUtil.GetPluginDir());
		}
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(Config));
		var xmlTextWriter = new System.Xml.XmlTextWriter(new System.IO.FileStream(GetConfigPath(), System.IO.FileMode.Create), System.Text.Encoding.Unicode);
		xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
		xmlTextWriter.Indentation = 4;
		xmlSerializer.Serialize(xmlTextWriter, _instance);
		xmlTextWriter.Close();
		return System.Threading.Tasks.Task.CompletedTask;
	}

	/// <summary>
	/// XmlSerializer builds a fresh Config, so a property missing from the file takes its type's
	/// default, such as false or 0, not the value from LoadDefaults. A malformed file makes this
	/// throw, and the exception surfaces through the Task returned by Load.
	/// </summary>
	public static System.Threading.Tasks.Task Deserialize() {
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(Config));
		using (System.IO.Stream stream = new System.IO.FileStream(GetConfigPath(), System.IO.FileMode.Open))
			_instance = (Config) xmlSerializer.Deserialize(stream);
		return System.Threading.Tasks.Task.CompletedTask;
	}
	public static string GetConfigPath() {
		return System.IO.Path.Combine(SMUtil.GetPluginDirNoData(), configFile);
	}
}
