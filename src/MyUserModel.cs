// The namespace named by a using line of the game's code; nothing the code uses lives in it.
namespace MyUserModel
{
}
