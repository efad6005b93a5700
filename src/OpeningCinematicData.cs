/*
 * Plain data holders: one cinematic entry with a name, text and clip name, and a list of entries.
 */
using System.Collections.Generic;

public class OpeningCinematicData
{
    public string name;
    public string text;
    public string cinematicclip;
}

public class OpeningCinematicSequence
{
    public List<OpeningCinematicData> tData; 
}
