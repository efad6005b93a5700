using System;

/// <summary>
/// Marks a static field as a developer setting, with the name a developer menu lists it under
/// (for example [DevSetting("Mute Sound")]).
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DevSettingAttribute : Attribute
{
    public string Name { get; private set; }

    public DevSettingAttribute(string name)
    {
        Name = name;
    }
}
