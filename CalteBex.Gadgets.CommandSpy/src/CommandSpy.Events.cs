using System;
using System.Collections.Generic;
using EnvDTE;
using CalteBex.Logging;

namespace CalteBex.Gadgets.CommandSpy
{
    public sealed partial class CommandSpy
    {
        #region Command Events

        /// <summary>
        /// Hooks the AfterExecute event of every command in the environment
        /// </summary>
        private void AdviseCommands()
        {
            SELogging.Write( "Advising command events", SELoggingPriority.Information );

            DTE dte = (DTE)GetService( typeof( DTE ) );

            // An empty command set GUID with ID 0 asks for the events of all commands.
            CommandEvents cmdEvents = dte.Events.get_CommandEvents( Guid.Empty.ToString( "B" ), 0 );
            cmdEvents.AfterExecute += new _dispCommandEvents_AfterExecuteEventHandler( cmdEvent_AfterExecute );

            // The events object is kept so that it stays alive as long as the package does.
            m_cmdEvents = new List<CommandEvents>();
            m_cmdEvents.Add( cmdEvents );
        }

        #endregion
    }
}
