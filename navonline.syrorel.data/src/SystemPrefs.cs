/*
 * Holds a string code paired with a string ertek, settable directly or through the two-argument
 * constructor.
 */
namespace navonline.syrorel.data
{
    public class SystemPrefs
    {
        public string code { get; set; }
        public string ertek { get; set; }

        public SystemPrefs() { }

        public SystemPrefs(string code_, string ertek_)
        {
            code = code_;
            ertek = ertek_;
        }
    }
}
