namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// Utility class for requesting various private dialog prompts.
    /// Assumes only one handler is actively registered to receive each
    /// request and that after a prompt the requester Unregisters all 
    /// view and view-model prompt handlers.
    /// </summary>
    public static class Prompter
    {
        #region Host Helper For Returning Responses

        /// <summary>
        /// Internal helper class Uses Host-specific pattern to generically handle requests for user input across app, allow non-application-aware
        /// assembly to return message-based data
        /// </summary>
        /// <typeparam name="TRequest">The input request</typeparam>
        /// <typeparam name="TResponse">The response returned from the user or dialog</typeparam>
        private class PromptHost<TRequest, TResponse>
        {
            /// <summary>
            /// Prompt the user.
            /// </summary>
            /// <param name="message">Application message prompt is listening for</param>
            /// <param name="data">The request of the user</param>
            /// <returns></returns>
            public TResponse Prompt(string message, TRequest data)
            {
                // The reply channel comes from the request name, so "SaveFile" is answered on
                // "[SaveFile-response]".
                PrompterArg<TRequest> request = new PrompterArg<TRequest>(string.Format("[{0}-response]", message), data);
                // Registered before the request is sent, so a handler that calls Respond inside
                // NotifyColleagues is captured.
                App.Messenger.Register<TResponse>(request.ResponseMessage, SetResponse);
                App.Messenger.NotifyColleagues(message, request);
                // The response must already have arrived by now. If no handler responded
                // synchronously, the return value is default(TResponse), which is null for
                // reference types.
                App.Messenger.UnregisterAll(this);
                return response;
            }

            /// <summary>
            /// Receive responses action
            /// </summary>
            /// <param name="value"></param>
            void SetResponse(TResponse value)
            {
                // If several handlers respond, the last value wins.
                response = value;
            }

            private TResponse response = default(TResponse);
        }

        #endregion
        #region Prompters

        /// <summary>
        /// Makes any number of requests to the user as long as the request method is known. Message is passed in along with a data type of any kind.
        /// The method returns the kind of data that is fed to it.
        /// </summary>
        /// <typeparam name="TRequest">The type of the data sent to the user</typeparam>
        /// <typeparam name="TResponse">The data type of the response sent back to the Prompter</typeparam>
        /// <param name="message">The message that accompanies the prompt</param>
        /// <param name="data">The data model information</param>
        /// <returns>The data returned from the dialog</returns>
        public static TResponse Request<TRequest, TResponse>(string message, TRequest data)
        {
            // A new host per call keeps each prompt's response separate.
            return new PromptHost<TRequest, TResponse>().Prompt(message, data);
        }

        /// <summary>
        /// Makes any number of requests to the user as long as the request method is known. Message is passed in,
        /// but no additional data. Within the Prompt method the numerous requests are determined.
        /// </summary>
        /// <typeparam name="TResponse">The data type of the response sent back to the Prompter</typeparam>
        /// <param name="message">The message that accompanies the prompt</param>
        /// <returns>The data returned from the dialog</returns>
        public static TResponse Request<TResponse>(string message)
        {
            // Handlers receive a PrompterArg<object> whose RequestValue is null.
            return new PromptHost<object, TResponse>().Prompt(message, null);
        }

        /// <summary>
        /// Request the source file path and the resource the user can come back to that source file from, if available.
        /// This method takes a message to send to the requester along with a display name and the current path to the information.
        /// </summary>
        /// <param name="message">The message that accompanies the request to the user</param>
        /// <param name="displayName">The empty string to display to the user in the case of a brand new file</param>
        /// <param name="existingPath">The currently open file path that was selected</param>
        /// <returns></returns>
        public static FilePromptResponse RequestFilePrompt(string message, string displayName, string existingPath)
        {
            return Request<FilePromptRequest, FilePromptResponse>(message, new FilePromptRequest(displayName, existingPath));
        }

        /// <summary>
        /// Request the source file path and the resource the user can come back to that source file from, if available.
        /// This method takes no additional information except for a message.
        /// </summary>
        /// <param name="message">Sends data through for the message block only</param>
        /// <returns>Result of the request for the user</returns>
        public static FilePromptResponse RequestFilePrompt(string message)
        {
            // No FilePromptRequest is sent, so the handler gets only the message name.
            return Request<FilePromptResponse>(message);
        }

        #endregion
    }
}
