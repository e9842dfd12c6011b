namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// This class receives a response that is a string and then of a certain type to pass back to the requester.
    /// </summary>
    /// <typeparam name="T">The type of object passes back and forth between requests and responses.</typeparam>
    public class PrompterArg<T>
    {
        /// <summary>
        /// Constructor that takes the request and returns the type of object requested
        /// </summary>
        /// <param name="responseMessage">The message string for a response</param>
        /// <param name="requestValue">The type of value requested</param>
        public PrompterArg(string responseMessage, T requestValue)
        {
            // ResponseMessage is the channel Prompter registered on just before sending this
            // request.
            RequestValue = requestValue;
            ResponseMessage = responseMessage;
        }

        /// <summary>
        /// Public method that send the response message object
        /// </summary>
        /// <param name="response"></param>
        public void Respond(object response)
        {
            // Handlers answer by calling this. The response is delivered on ResponseMessage to
            // whoever registered for it.
            App.Messenger.NotifyColleagues(ResponseMessage, response);
        }

        /// <summary>
        /// Generic object of type T to pass back and forth to the ViewModel
        /// </summary>
        public T RequestValue { get; private set; }

        /// <summary>
        /// Message in the form of a string
        /// </summary>
        public string ResponseMessage { get; private set; }

        public override string ToString()
        {
            return $"Request = {RequestValue}, Response with \"{ResponseMessage}\"";
        }

    }
}
