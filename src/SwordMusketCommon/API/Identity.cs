namespace SwordMusketCommon.API
{
	/// <summary>
	/// A player's entry in the nickname service, as its JSON answer gives it.
	/// </summary>
	public class Identity
	{
		public string nickname { get; set; }
	}
}
