/*
 * Declares a logger whose Save can run directly or as a System.Timers elapsed handler.
 */
using System;
using System.Timers;

namespace SwordMusketServer.Admin.Logging
{
    public interface ILogger
    {
        void Save(Object sender, ElapsedEventArgs e);
        void Save();
    }
}
