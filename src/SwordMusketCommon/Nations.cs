namespace SwordMusketCommon
{
	/// <summary>
	/// The nations of the mod, one for each culture of the engine.
	/// </summary>
	public static class Nations
	{
		public enum NationsEnum
		{
			Fransa,
			Britanya,
			Prusya,
			Avusturya,
			Rusya,
			Osmanli
		}

		/// <summary>
		/// Maps an engine culture id to its nation; an unknown id gives Fransa.
		/// </summary>
		public static NationsEnum GetNationsbyNativeString(string cultureId)
		{
			switch (cultureId)
			{
				case "battania": return NationsEnum.Britanya;
				case "empire": return NationsEnum.Prusya;
				case "khuzait": return NationsEnum.Avusturya;
				case "sturgia": return NationsEnum.Rusya;
				case "aserai": return NationsEnum.Osmanli;
				default: return NationsEnum.Fransa;
			}
		}
	}
}
