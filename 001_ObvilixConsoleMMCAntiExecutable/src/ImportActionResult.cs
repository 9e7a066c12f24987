/*
 * Import outcomes; members after PolicyItemNotFound are implicit, so FileItemNotFound is 3 and
 * PublisherItemNotFound is 5.
 */
using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public enum ImportActionResult
    {
        Failed = 0,		
        Success = 1,		
        PolicyItemNotFound = 2,		
        FileItemNotFound,		
        FolderItemNotFound,		
        PublisherItemNotFound,	
    }
}
