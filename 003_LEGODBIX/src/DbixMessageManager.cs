namespace LEGO.DBIX {
    using System.Collections.Generic;
    using LEGO.ModelSDK;
    using System;
    using System.Linq;
    
    /// <summary>
    /// Process-wide singleton bus. Send messages are fanned out to every registered receiver; get
    /// messages have a single receiver per type whose return value is handed back to the sender.
    /// </summary>
    public class DbixMessageManager
    {

        /// <summary>
        /// Created lazily on first access to Instance and never reset, so UnregisterAll is the only
        /// way to drop registrations.
        /// </summary>
        private static DbixMessageManager _instance;

        Dictionary<DbixMessages.MessageType, List<IDbixMessageReceiver>> receivers;
        Dictionary<DbixMessages.GetMessageType, IDbixMessageReceiver> getReceivers;

        private DbixMessageManager()
        {
            receivers = new Dictionary<DbixMessages.MessageType, List<IDbixMessageReceiver>>();
            getReceivers = new Dictionary<DbixMessages.GetMessageType, IDbixMessageReceiver>();
        }


        /**
         * Get the singleton instance of the message manager.
         * 
         * @returns :
         *      The instance of the manager.
         */
        public static DbixMessageManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DbixMessageManager();
                }
                return _instance;
            }
        }


        /**
         * Register a receiver to a message.
         * 
         * @param receiver :
         *      The receiver to register.
         * 
         * @param message :
         *      The message to register to.
         */
        public void Register(IDbixMessageReceiver receiver, DbixMessages.MessageType message)
        {
            // A receiver is added at most once per message type, so repeated Register calls do not
            // cause duplicate deliveries.
            if (receivers.ContainsKey(message))
            {
                if (!receivers[message].Contains<IDbixMessageReceiver>(receiver))
                    receivers[message].Add(receiver);
            }
            else
            {
                receivers[message] = new List<IDbixMessageReceiver>() { receiver };
            }
        }

        /**
         * Unregister a receiver to a message.
         * 
         * @param receiver :
         *      The receiver to unregister.
         * 
         * @param message :
         *      The message to register to.
         */
        public void Unregister(IDbixMessageReceiver receiver, DbixMessages.MessageType message)
        {
            // Unregistering an unknown message type or receiver is a no-op; an emptied list stays
            // in the dictionary.
            if (receivers.ContainsKey(message))
            {
                receivers[message].Remove(receiver);
            }
        }


        /**
         * Register a receiver to a get message.
         * 
         * @param receiver :
         *      The receiver to register.
         * 
         * @param message :
         *      The get message type.
         */
        public void RegisterGet(IDbixMessageReceiver receiver, DbixMessages.GetMessageType message)
        {
            // Only one receiver per get message type: a later registration silently replaces the
            // earlier one.
            getReceivers[message] = receiver;
        }


        /**
         * Unregister a receiver to a get message.
         * 
         * @param receiver :
         *      The receiver to unregister.
         * 
         * @param message :
         *      The get message type.
         */
        public void UnregisterGet(IDbixMessageReceiver receiver, DbixMessages.GetMessageType message)
        {
            // Removes the entry regardless of which receiver is passed, so any caller can remove
            // another receiver's registration.
            if (getReceivers.ContainsKey(message))
            {
                getReceivers.Remove(message);
            }
        }



        /**
         * Unregister all the receivers of the manager.
         */
        public void UnregisterAll()
        {
            receivers.Clear();
            getReceivers.Clear();
        }

        /**
         * Send a message to all the receivers.
         * 
         * @param sender :
         *      The sender of the message.
         * 
         * @param message :
         *      The message to send.
         * 
         * @param args :
         *      Arguments to send with the message. (optional)
         */
        public void SendMessage(object sender, DbixMessages.MessageType message, params object[] args)
        {
            // Messages whose arguments do not match MessageSignatures are dropped with a warning
            // and reach no receiver.
            if (!IsValidMessage(message, args))
            {
                LEGOLogger.LogWarning("Wrong signature for message : {0} sent by {1}", message.ToString(), sender.GetType().ToString());
                return;
            }

            // An existing but empty list takes this branch, so no "no receiver" warning is logged
            // for it.
            if (receivers.ContainsKey(message) && receivers[message] != null)
            {
                // Receivers run synchronously in registration order; a receiver that registers or
                // unregisters for this same message during the loop modifies the list being
                // enumerated, which throws.
                foreach (IDbixMessageReceiver receiver in receivers[message])
                {
                    receiver.OnMessageReceived(sender, message, args);
                }
            }
            else
            {
                LEGOLogger.LogWarning("No receiver registered for message : {0} sent by {1}", message.ToString(), sender.GetType().Name);
            }
        }



        /**
         * Send a get message to a receiver.
         * 
         * @param sender :
         *      The sender of the message.
         * 
         * @param message :
         *      The get message to send.
         * 
         * @param args :
         *      Arguments to send with the message. (optional)
         * 
         * @returns :
         *      The message return value.
         */
        public object SendGetMessage(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            if (!IsValidGetMessage(message, args))
            {
                LEGOLogger.LogWarning("Wrong signature for get message : {0} sent by {1}", message.ToString(), sender.GetType().ToString());
                // A fresh object is returned instead of null on failure, so callers cannot tell
                // failure apart by a null check.
                return new object();
            }

            // A type with no registration and a receiver registered as null both fall through to
            // the warning below.
            if (getReceivers.ContainsKey(message) && getReceivers[message] != null)
            {
                return getReceivers[message].OnGetMessageReceived(sender, message, args);
            }
            else
            {
                LEGOLogger.LogWarning("No receiver registered for message : {0} sent by {1}", message.ToString(), sender.GetType().Name);
                return new object();
            }
        }


        /// <summary>
        /// Same contract as SendGetMessage, but the receiver returns several values and failures
        /// return an empty array.
        /// </summary>
        public object[] SendGetMessageMany(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            if (!IsValidGetMessage(message, args))
            {
                LEGOLogger.LogWarning("Wrong signature for get message : {0} sent by {1}", message.ToString(), sender.GetType().Name);
                return new object[0];
            }

            if (getReceivers.ContainsKey(message) && getReceivers[message] != null)
            {
                return getReceivers[message].OnGetMessageReceivedMany(sender, message, args);
            }
            else
            {
                LEGOLogger.LogWarning("No receiver registered for message : {0} sent by {1}", message.ToString(), sender.GetType().Name);
                return new object[0];
            }
        }

        /// <summary>
        /// Matches arguments by the short runtime type name, not by assignability: a subclass
        /// instance or a same-named type from another namespace is judged by its Name alone, e.g. a
        /// bool arg passes as "Boolean".
        /// </summary>
        private bool IsValidMessage(DbixMessages.MessageType message, params object[] args)
        {
            // Throws KeyNotFoundException if the message type has no entry in MessageSignatures,
            // so every enum value needs a signature.
            if (args.Length != DbixMessages.MessageSignatures[message].Length)
            {
                return false;
            }

            for (int i = 0; i < args.Length; ++i)
            {
                // A null argument throws NullReferenceException here, so null cannot be passed as
                // a message argument.
                Type argType = args[i].GetType();
                string typeOfArg = argType.Name;
                string typeAsked = DbixMessages.MessageSignatures[message][i];

                if (!typeOfArg.Equals(typeAsked))
                {
                    LEGOLogger.LogWarning("Expected {0} and got {1}", typeAsked, typeOfArg);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same name-based check as IsValidMessage, against GetMessageSignatures and without
        /// logging the mismatch.
        /// </summary>
        private bool IsValidGetMessage(DbixMessages.GetMessageType message, params object[] args)
        {
            if (args.Length != DbixMessages.GetMessageSignatures[message].Length)
            {
                return false;
            }

            for (int i = 0; i < args.Length; ++i)
            {
                if (!args[i].GetType().Name.Equals(DbixMessages.GetMessageSignatures[message][i]))
                {
                    return false;
                }
            }

            return true;
        }

    }
}
