using System;
using System.Collections.Generic;

namespace PopImagesParserNET
{
    /// <summary>
    /// A mail receiver that Form1 runs: connect, fetch the messages, save their images.
    /// </summary>
    interface IReceiver
    {
        bool connectToEmail(String hostname, int port, bool ssl, String username, String pass, bool recent);

        List<Object> FetchAllMessages();

        /// <summary>
        /// Fetches the messages with the given UIDs.
        /// </summary>
        List<Object> FetchAllMessages(List<long> uids);

        List<String> getImagesNames(List<Object> messages, String storePath);

        String getErrorMessage();
    }
}
