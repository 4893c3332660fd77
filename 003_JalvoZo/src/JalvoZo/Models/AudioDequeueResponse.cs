/*
 * Extends the response envelope with the dequeued audio file, the target display and the play
 * time. Its constructors forward to the base, so Code and Message follow the same rules.
 */
using System;

namespace JalvoZo.Models
{
    public class AudioDequeueResponse : ApiResponse
    {
        public AudioDequeueResponse()
        {
        }

        public AudioDequeueResponse(ErrorCodes code) : base(code)
        {
        }

        public AudioDequeueResponse(string message) : base(message)
        {
        }

        public int AudioFileID { get; set; }
        public int DisplayID { get; set; }
        public DateTime PlayTime { get; set; }
    }
}
