// Stand-in: empty namespaces that the game's files name only in `using` lines (their packages are not here).
// Compiled into the game (src/Game.csproj): a namespace with no types does not cross an assembly reference.
namespace UnityEngine.Experimental.Rendering { }
namespace UnityEngine.Assertions { }
namespace DG.Tweening.Core { }
namespace Coffee.UIExtensions { }
namespace Shapes { }
namespace ObjectPool { }
namespace DoCore { }
namespace DoCore.Extension { }
namespace com.ootii.Messages { }
