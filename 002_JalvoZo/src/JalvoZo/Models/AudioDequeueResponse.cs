/*
 * A dequeue result that adds an audio file, a display and a scheduled play time to the base code
 * and message.
 */
using System;

namespace JalvoZo.Models
{
    public class AudioDequeueResponse : ApiResponse
    {
        public AudioDequeueResponse() : base() { }
        public AudioDequeueResponse(ErrorCodes code) : base(code) { }
        public AudioDequeueResponse(string message) : base(message) { }

        public int AudioFileID { get; set; }
        public int DisplayID { get; set; }
        public DateTime PlayTime { get; set; }
    }
}
