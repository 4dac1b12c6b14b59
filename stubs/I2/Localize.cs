// Stand-in for I2.Loc.Localize (I2 Localization): the component that names the term of its object's text; it holds the term and draws nothing.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string Term { get; set; }
        public string SecondaryTerm { get; set; }

        public void SetTerm(string primary)
        {
            Term = primary;
        }

        /// <summary>The secondary term names the font; null leaves it as it was.</summary>
        public void SetTerm(string primary, string secondary)
        {
            Term = primary;
            if (secondary != null) SecondaryTerm = secondary;
        }
    }
}
