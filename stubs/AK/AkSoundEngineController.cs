// Stand-in for Wwise's AkSoundEngineController: holds the language the sound engine starts in.
public class AkSoundEngineController
{
    public static string s_Language = "English(US)";
}
