namespace Expert_Service
{
		using System.ServiceProcess;

		static class Program
		{
				/// <summary>
				/// The main entry point for the application.
				/// </summary>
				static void Main()
				{
						ServiceBase[] ServicesToRun;
						ServicesToRun = new ServiceBase[]
							{ 
								new ExpertService()                                    
							};

						// Blocks until every service in the array has stopped.
						ServiceBase.Run(ServicesToRun);
				}
		}
}
