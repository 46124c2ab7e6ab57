// Stand-in for libraries the game only imports (DG.Tweening, Holoville.HOTween, UnityAsync, PathologicalGames, Spine.Unity.Examples, RSG, SimpleJSON): one placeholder type each so the using directives resolve.
namespace DG.Tweening { public sealed class DGTweeningImportPlaceholder { } }
namespace Holoville.HOTween { public sealed class HOTweenImportPlaceholder { } }
namespace UnityAsync { public sealed class UnityAsyncImportPlaceholder { } }
namespace PathologicalGames { public sealed class PathologicalGamesImportPlaceholder { } }
namespace Spine.Unity.Examples { public sealed class SpineExamplesImportPlaceholder { } }
namespace RSG { public sealed class RSGImportPlaceholder { } }
namespace SimpleJSON { public sealed class SimpleJSONImportPlaceholder { } }
