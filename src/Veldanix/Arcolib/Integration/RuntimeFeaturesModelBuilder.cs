/*
 * Builds a features model from the tracker's current input frame and registers it.
 * BuildModelFromInput copies the raw pixels into a temporary texture and builds a model from it.
 * If the model's quality is at least 0.1, it passes an inactive copy of target to
 * AppendModelWithBinding. RemoveAllBindings resets the tracker and behaviour and clears the
 * binding list.
 */
using UnityEngine;
namespace Veldanix.Arcolib.Integration
{
    public class RuntimeFeaturesModelBuilder : MonoBehaviour
    {
        public FeaturesTrackerInspector featuresInspector;
        public TrackerBehavior behaviour;
        public GameObject target;
        public void BuildModelFromInput()
        {
            if (!featuresInspector) return;
            FeaturesTracker t = featuresInspector.GetTracker();
            if (!t || !t.hasEnoughFeatures) return;
            InputSource cinput = t.input;

            Texture2D crop = new Texture2D(cinput.width, cinput.height, (TextureFormat)cinput.bytesPerPixel, false);
            // For example, 640 by 480 pixels at 4 bytes each gives 1,228,800 bytes.
            int pixelsSize = cinput.width * cinput.height * cinput.bytesPerPixel;
            crop.LoadRawTextureData(cinput.pixelsData, pixelsSize);
            crop.Apply(updateMipmaps: false);

            FeaturesModel model = new FeaturesModel();
            model.Create(crop, new Rect());
            Destroy(crop);
            if (model.qualityLevel >= 0.1f)
            {
                GameObject go = Instantiate(target);
                // The copy starts disabled and is stored in the new binding.
                go.SetActive(false);
                this.AppendModelWithBinding(model, go);
            }
        }
        public void AppendModelWithBinding(FeaturesModel model, GameObject customObject)
        {
            if (!featuresInspector) return;
            FeaturesTracker t = featuresInspector.GetTracker();
            if (t)
            {
                FeaturesBinding b = new FeaturesBinding();
                b.gameobject = customObject;
                b.modelData = null;
                b.behaviour = behaviour;
                featuresInspector.bindingList.Add(b);
                // The binding goes into the inspector's list before the model is appended as
                // training data.
                t.AppendTrainingData(model);
            }
        }

        public void RemoveAllBindings()
        {
            if (!featuresInspector) return;
            FeaturesTracker t = featuresInspector.GetTracker();
            if (t) t.Reset();
            // The behaviour is reset even when no tracker is found.
            behaviour.Reset();
            featuresInspector.bindingList.Clear();
        }
    }
}
