/*
 * Reply to the launcher version check: latest version and installer URL.
 */
using RMLauncher.Tools;

namespace RMLauncher;

public class CheckVersionResponse : Response
{
    public string version { get; set; }
    public string url { get; set; }
}
