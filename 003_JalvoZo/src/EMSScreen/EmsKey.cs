/*
 * Holds a list of key files that starts out empty, never null.
 */
using System.Collections.Generic;
using JalvoZo.Models;

namespace EMSScreen
{
    public class EmsKey
    {
        public List<EmsKeyFile> Files { get; set; } = new List<EmsKeyFile>();
    }
}
