// The level editor's namespace: the editor is not part of the game, and its pawns only name it.
namespace TheEngine.Editor
{
}
