// Stand-in for UnityEngine.Rendering (Unity engine): the namespace the graphics settings import. The
// game uses nothing from it, and nothing is rendered here, so it is empty.
namespace UnityEngine.Rendering
{
}
