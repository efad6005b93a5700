/// <summary>A view of an NPC screen, filled from the data it is given.</summary>
public interface INPCMode
{
    void SeedData(object param);
}
