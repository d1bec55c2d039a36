/// <summary>
/// Carries string arguments for a tip; args starts out null.
/// </summary>
public class TipsContent
{
    public string[] args;
}
