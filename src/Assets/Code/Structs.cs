//The game's shared structs; the scripts here name the namespace and use nothing in it yet.
namespace Structs {
}
