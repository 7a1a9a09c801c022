using SimpleJson;

namespace VallaNex
{
    /// <summary>
    /// A chat line for a channel; the message is any JSON value.
    /// </summary>
    public class ChatMessage
    {
        public readonly string channel;
        public readonly object message;

        public ChatMessage(string channel, object message)
        {
            this.channel = channel;
            this.message = message;
        }

        /// <summary>
        /// The line as sent: {"channel": ..., "message": ...}.
        /// </summary>
        public override string ToString()
        {
            var json = new JsonObject();
            json["channel"] = channel;
            json["message"] = message;
            return json.ToString();
        }
    }
}
