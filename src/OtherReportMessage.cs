/// <summary>
/// A mail whose content is the body's "text" value translated through Utils.XLAT, or "Loading..."
/// while the body is missing. Setting content writes the text into the body, adding the key if
/// needed, and fires mailUpdated. The setter needs a loaded body, and Display only does the base
/// read marking.
/// </summary>
public class OtherReportMessage : AbstractMailEntry
{
    public string content
    {
        get
        {
            if (body == null)
            {
                return "Loading...";
            }
            return Utils.XLAT(body["text"] as string);
        }
        set
        {
            if (!body.ContainsKey("text"))
            {
                body.Add("text", string.Empty);
            }
            body["text"] = value;
            if (mailUpdated != null)
            {
                mailUpdated();
            }
        }
    }

    public override string ToString()
    {
        return base.ToString() + "content=" + content;
    }

    public override void Display()
    {
        base.Display();
    }
}
