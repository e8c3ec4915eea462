/*
 * Declares permission check and request calls, a directory path query, and a change event carrying
 * a bool.
 */
using System;

namespace ralrovio.Interfaces
{
    public interface IWriteExtFilePermission
    {
        bool CheckWriteExtFilePermission();
        bool RequestWriteExtFilePermission();
        string GetWriteExtDirectoryPath();
        event EventHandler<bool> WriteExtFilePermissionChanged;
    }
}
