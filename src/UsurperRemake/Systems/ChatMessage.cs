using System;
using System.Text.Json;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// Chat message model.
    /// </summary>
    public class ChatMessage
    {
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Text fields start as empty strings rather than null when unset.
        /// </summary>
        public string From { get; set; } = "";
        /// <summary>The one a tell goes to; empty for lines to everyone.</summary>
        public string To { get; set; } = "";
        public string Type { get; set; } = "";
        public string Text { get; set; } = "";
    }
}
