using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Talrenix.Mirario
{
    /// <summary>
    /// Base class for all Commands. The class defines the transmit / response mechanism used for all commands.
    /// Included in the class is the command notification delegate and the object that's
    /// chosen to accompany transmit notification and exceptions.
    /// Exceptions that may be fired during transmission in AND pertinent only to that specific command
    /// </summary>
    public abstract class Generic_ASX_7000_Command
    {
        #region internal routines needed to implement M2M Interface -- super-classed by all command classes in ASX_7000_Commands library

        protected string commandString;

        internal cmdStates commandState;

        #endregion
        
        #region user observable properties

        public delegate void TransmitNotificationFunction(object[] txAlertArgs_a1_is_bool);

        public List<object> parameters { get; set; }
        public string commandAsTransmitted { get; internal set; }
        public string responseAsReceived { get; internal set; }
        public ASX_7000.TransmitNotificationFunction cmdSpecific_TX_Alert { get; set; }

        public cmdStates CommandState { get { return commandState; } }

        public string CommandString { get { return commandString; } }

        #endregion

        #region public methods and constructor

        /// <summary>
        /// Starts with an empty parameter list and empty transmit and response strings, so readers
        /// never meet null before a transaction.
        /// </summary>
        public Generic_ASX_7000_Command()
        {
            parameters = new List<object>();
            cmdSpecific_TX_Alert = null;
            commandAsTransmitted = String.Empty;
            responseAsReceived = String.Empty;
        }
        #endregion

        #region internal methods implement M2M Interface

        /// <summary>
        /// Returns the command word at index 0, then each parameter in list order, so the list
        /// order is the order sent.
        /// </summary>
        internal string[] GetCommandStrings()
        {
            // For example, two parameters give a three-element array.
            var parms = new string[parameters.Count + 
                /* this is the only parameter that's not in the parameters list -- it is static in every command class */ 1];
            int x = 0;
            parms[x++] = commandString;
            foreach (object op in parameters)
            {
                // Only a boxed double goes through the culture-aware formatter; float, decimal and
                // everything else use ToString.
                if (op is double)
                    parms[x++] = TALRENIX.Mirario.Acculturation.acculturedStatics.ToAcculturedString((double)op);
                else
                    parms[x++] = op.ToString();
            }
            return parms;
        }

        #endregion
    }

}
