/// <summary>
/// Logger and the logger names some files import under an alias (using Logger = DP.Logger, ...)
/// or call qualified (ValterenQuery.Logger): all are the one logger D.
/// </summary>
public class Logger : D
{
}

namespace DP
{
    public class Logger : D
    {
    }
}

namespace ValterenQuery
{
    public class Logger : D
    {
    }
}
