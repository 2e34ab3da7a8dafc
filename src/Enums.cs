/*
 * Shared enums: codes for network message types, written as each data message's leading int, and
 * the player roles.
 */
namespace PizzasPlease
{
    /// <summary>
    /// Each code is its declaration position, so inserting a member changes every later code on
    /// both ends.
    /// </summary>
    enum NetworkMessages
    {
        CLIENTHELLO,
        SERVERWELCOME,
        LOBBYUPDATEPLAYERCOUNT,
        ROLEASSIGN,
        SENDTOPPING,
        SETCONVEYORSPEED,
        SENDPIZZAORDER,
        SENDPIZZA,
        SENDPIZZADELIVERY,
        STARTGAME,
        ENDGAME,
        SCOREDELIVERY,
    }

    public enum Role
    {
        NONE,
        MANAGER,
        CHEF,
        ASSISTANT
    }

    
}
