/// <summary>
/// One player row of a kingdom boss report: who attacked, from where, and the troops taken in and
/// killed.
/// </summary>
public class MemberDetail
{
    public string k;
    public string x;
    public string y;

    public string uid;
    public string name;
    public string acronym;
    public string portrait;
    public string icon;
    public int lord_title;

    public long start_troops;
    public long kill_troops;

    public string fullname
    {
        get
        {
            if (!string.IsNullOrEmpty(acronym))
                return "(" + acronym + ")" + name;
            return name;
        }
    }

    public string site
    {
        get { return "K: " + k + " X: " + x + " Y: " + y; }
    }
}
