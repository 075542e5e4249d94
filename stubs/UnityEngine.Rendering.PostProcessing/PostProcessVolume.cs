// Stand-in for Post Processing Stack v2's PostProcessVolume: a component holding its profile and
// blending data. `profile` is the volume's own copy of `sharedProfile`, made on first use.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal = false;
        public float blendDistance = 0f;
        public float weight = 1f;
        public float priority = 0f;

        PostProcessProfile internalProfile;

        public PostProcessProfile profile
        {
            get
            {
                if (internalProfile == null)
                    internalProfile = sharedProfile != null ? sharedProfile.Copy() : CreateProfile();
                return internalProfile;
            }
            set { internalProfile = value; }
        }

        static PostProcessProfile CreateProfile() => ScriptableObject.CreateInstance<PostProcessProfile>();
    }
}
