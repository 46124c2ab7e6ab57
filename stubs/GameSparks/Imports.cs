// Stand-in for the GameSparks real-time namespace (GameSparks.RT), which the game only imports: one placeholder type so the using directive resolves.
namespace GameSparks.RT { public sealed class GameSparksRTImportPlaceholder { } }
