namespace RMLauncher.Tools;

/// <summary>
/// Common part of every server answer: code 0 is success, otherwise msg is a Lang key.
/// </summary>
public class Response
{
    public int code { get; set; }
    public string msg { get; set; } = "";
}

public class LoginResponse : Response
{
    public string token { get; set; } = "";
    public string phone { get; set; } = "";
    public string permissions { get; set; } = "";
    public string head_url { get; set; } = "";
}
