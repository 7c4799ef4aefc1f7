/*
 * Creates each command class's instance on first request and keeps it by type, so later requests
 * for that class get the same object.
 */
using System;
using System.Collections.Generic;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// One shared instance of each command class.
    /// </summary>
    public static class Singleton
    {
        private static readonly Dictionary<Type, Command> _commands = new Dictionary<Type, Command>();

        public static Command FromType<T>() where T : Command, new()
        {
            // Locking makes the lookup and the insert one step, so racing threads cannot create
            // two instances.
            lock (_commands)
            {
                Command command;
                if (!_commands.TryGetValue(typeof(T), out command))
                {
                    command = new T();
                    _commands.Add(typeof(T), command);
                }
                return command;
            }
        }
    }
}
