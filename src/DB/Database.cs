// The dragon skill screens import the namespace "Database" (a name the data layer had before it
// became DB). It holds no types; declaring it keeps those imports valid.
namespace Database
{
}
