/*
 * Event data carrying the MigrationItem that a progress event reports; Item can be set only
 * through the constructor.
 */
using System;

namespace Torritix.QuickConnect.Migration
{
    public class MigrationProgressEventArgs : EventArgs
    {
        public MigrationProgressEventArgs(MigrationItem item)
        {
            Item = item;
        }

        public MigrationItem Item { get; private set; }
    }
}
