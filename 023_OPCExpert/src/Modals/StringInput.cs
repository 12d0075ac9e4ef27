namespace OPCExpert.Modals
{
	/// <summary>
	/// The comment asked for by the alarm and condition actions (add comment, acknowledge,
	/// confirm): RequestStringInput under the name and member those callers use.
	/// </summary>
	public class StringInput : RequestStringInput
	{
		public StringInput() : base("Comment:")
		{
			Text = "Comment";
		}

		/// <summary>The text entered, set on OK.</summary>
		public string sInput { get { return sUserInput; } }
	}
}
