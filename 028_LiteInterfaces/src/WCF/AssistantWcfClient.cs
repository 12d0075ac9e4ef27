/*
 * Serves as both ends of a duplex WCF client: calls from the service go to the UpdateReceived and
 * CommandReceived delegates, and Send and Command are passed on over the channel stored by
 * SetChannel. Each method returns null when its delegate or channel is unset.
 */
namespace LiteInterfaces.WCF
{
    public class AssistantWcfClient : AssistantWcfInterface.IAssistantCommandCallback, AssistantWcfInterface.IAssistantCommandUpdate
    {
        public UpdateDelegate UpdateReceived { get; set; }
        public CommandDelegate CommandReceived { get; set; }

        private AssistantWcfInterface.IAssistantCommandUpdate UpdateChannel;

        public AssistantWcfClient()
        {

        }
        /// <summary>
        /// Until this runs, Send and Command return null; CreateClient calls it for you.
        /// </summary>
        public void SetChannel(AssistantWcfInterface.IAssistantCommandUpdate update)
        {
            UpdateChannel = update;
        }
        public object UpdateCallback(string value)
        {
            return UpdateReceived?.Invoke(value);
        }

        public object CommandCallback(string command, params object[] args)
        {
            return CommandReceived?.Invoke(command, args);
        }
        public object Send(string json)
        {
            return UpdateChannel?.Send(json);
        }

        public object Command(string command, params object[] args)
        {
            return UpdateChannel?.Command(command, args);
        }
    }

}
