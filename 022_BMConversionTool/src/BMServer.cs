/*
 * Holds one side's node names, program ID and status validation, defaulting both nodes to
 * localHost and validation to 5000.
 */
namespace BMConversionTool
{
	public class BMServer
	{
		public string NodePrimary;

		public string NodeSecondary;

		public string ProgramID;

		public int StatusValidation;

		public BMServer()
		{
			StatusValidation = 5000;
			NodePrimary = "localHost";
			NodeSecondary = "localHost";
		}
	}
}
