// Stand-in for UnityEngine.Projector (Unity engine): holds the material it would project; projects nothing.
namespace UnityEngine
{
    public class Projector : Behaviour
    {
        public Material material;
    }
}
