namespace LEGO.DBIX
{
    using System.Collections.Generic;

    /**
     * This classes regrouped all the possible messages.
     * Use the DbixMessageManager to send and receive messages.
     */
    public static class DbixMessages
    {
        /**
         * Register the message names here with there parameter.
         */
        public enum MessageType
        {
            /// <summary>
            /// Each value must also have an entry in MessageSignatures, or sending it throws during
            /// validation.
            /// </summary>
            MSG_PLAYER_PREPROCESS_STEP,
            MSG_PLAYER_PRE_STEP,
            MSG_FADE_BRICKS,
            MSG_ANIMATED_TRANSITION_STARTED,
            MSG_ANIMATED_TRANSITION_ENDED,
            MSG_TOGGLE_UI,
            MSG_TOGGLE_ANIM_INPUT_LOCK,
            /// <summary>
            /// Enum values are used only as dictionary keys, so reordering them is harmless unless
            /// they are stored or compared as integers elsewhere.
            /// </summary>
            MSG_ALIGNMENT_ELEMENTS_CLOSE_START_ON_FULLSCREEN_EOP,   // Send when the alignment animations are in their close start state during fullscreen closing of the EOP
            MSG_EOP_MANAGER_READY,
            /// <summary>
            /// The MSB_ spelling is the name senders and receivers use; renaming it means renaming
            /// every reference.
            /// </summary>
            MSB_EOP_BRICK_FINISHED_ROTATING,
            MSG_SETTINGS_MENU_CLOSED,
            MSG_EDIT_MODE_ENTER,
            MSG_EDIT_MODE_EXIT
        };


        /**
         * Define the argument each message need to send.
         */
        public static Dictionary<MessageType, string[]> MessageSignatures = new Dictionary<MessageType, string[]>()
        {
            {MessageType.MSG_PLAYER_PRE_STEP,                   new string[] {"StepTransition"}},
            {MessageType.MSG_PLAYER_PREPROCESS_STEP,            new string[] {"StepTransition"}},
            {MessageType.MSG_FADE_BRICKS,                       new string[] {"StepInfo", "Action"}},
            {MessageType.MSG_ANIMATED_TRANSITION_STARTED,       new string[] {"AnimatedTransition", "StepTransition"}},
            {MessageType.MSG_ANIMATED_TRANSITION_ENDED,         new string[] {"AnimatedTransition", "StepTransition"}},
            {MessageType.MSG_TOGGLE_UI,                         new string[] {"Boolean"}},
            {MessageType.MSG_TOGGLE_ANIM_INPUT_LOCK,            new string[] {"Boolean"}},
            {MessageType.MSG_ALIGNMENT_ELEMENTS_CLOSE_START_ON_FULLSCREEN_EOP,  new string[] {}},
            {MessageType.MSG_EOP_MANAGER_READY,                 new string[] {}},
            {MessageType.MSB_EOP_BRICK_FINISHED_ROTATING,       new string[] {}},
            {MessageType.MSG_SETTINGS_MENU_CLOSED,                  new string[] {}},
            {MessageType.MSG_EDIT_MODE_ENTER,                   new string[] {}},
            {MessageType.MSG_EDIT_MODE_EXIT,                        new string[] {}}
        };


        /**
         * Register the get message name here with there parameter.
         */
        public enum GetMessageType
        {
            
        };



        /**
         * Define the argument each get message need to send.
         */
        public static Dictionary<GetMessageType, string[]> GetMessageSignatures = new Dictionary<GetMessageType, string[]>()
        {
            
        };
    }
}
