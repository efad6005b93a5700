using System.Collections;

/// <summary>
/// A leg of a march's view (moving out, fighting, coming back, done), driven by its
/// MarchViewControler with the leg's data.
/// </summary>
public interface IMarchBaseState
{
    MarchViewControler Controler { get; set; }

    MarchViewControler.Data StateData { get; set; }

    Hashtable Data { get; set; }

    bool IsInitState { get; set; }

    bool IsReady { get; set; }

    void Dispose();
}
