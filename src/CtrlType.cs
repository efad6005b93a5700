/// <summary>What HiddenObjectPosSaver hides: the object, or its sprite renderer.</summary>
public enum CtrlType
{
    gameObject,
    spriteRender,
}
