// GUI.cs names this namespace in a using; nothing in it uses a type of it, so it holds none.
namespace EVTARIX.Sound
{
}
