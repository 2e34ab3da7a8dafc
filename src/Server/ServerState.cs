/*
 * Phases of a server session, from lobby through pregame and play to the end.
 */
namespace PizzasPlease.Server
{
    enum ServerState
    {
        LOBBY,
        PREGAME,
        INGAME,
        ENDGAME
    }
}
