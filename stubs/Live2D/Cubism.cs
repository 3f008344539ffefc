// Stand-in for the Live2D Cubism SDK: CubismModel with its parameters, parameter blending and the
// render controller's sorting. Not Live2D's code. Nothing is drawn or animated.
// Stand-in extra (not in the SDK): CubismModel.AddParameters(count) gives a model that many more
// parameters (value 0), each a CubismParameter on a child object under a child named "Parameters",
// as the SDK lays them out; Parameters lists them in order.
using UnityEngine;

namespace Live2D.Cubism.Core
{
    public class CubismParameter : MonoBehaviour
    {
        public float Value;
    }

    public class CubismModel : MonoBehaviour
    {
        private CubismParameter[] parameters = new CubismParameter[0];

        public CubismParameter[] Parameters => parameters;

        public void AddParameters(int count)
        {
            Transform holder;
            if (parameters.Length > 0)
            {
                holder = parameters[0].transform.parent;
            }
            else
            {
                holder = new GameObject("Parameters").transform;
                holder.SetParent(transform, false);
            }
            CubismParameter[] all = new CubismParameter[parameters.Length + count];
            parameters.CopyTo(all, 0);
            for (int i = parameters.Length; i < all.Length; i++)
            {
                GameObject parameterObject = new GameObject("Parameter" + i);
                parameterObject.transform.SetParent(holder, false);
                all[i] = parameterObject.AddComponent<CubismParameter>();
            }
            parameters = all;
        }
    }
}

namespace Live2D.Cubism.Framework
{
    using Live2D.Cubism.Core;

    public enum CubismParameterBlendMode
    {
        Multiply
    }

    public static class CubismParameterExtensionMethods
    {
        public static void BlendToValue(this CubismParameter parameter, CubismParameterBlendMode mode, float value)
        {
            switch (mode)
            {
                case CubismParameterBlendMode.Multiply:
                    parameter.Value *= value;
                    break;
            }
        }
    }
}

namespace Live2D.Cubism.Framework.LookAt
{
    // Placeholder: the scripts import this namespace and use nothing from it.
    internal static class LookAtPlaceholder
    {
    }
}

namespace Live2D.Cubism.Framework.MouthMovement
{
    // Placeholder: the scripts import this namespace and use nothing from it.
    internal static class MouthMovementPlaceholder
    {
    }
}

namespace Live2D.Cubism.Rendering
{
    public enum CubismSortingMode
    {
        BackToFrontZ,
        BackToFrontOrder
    }

    public class CubismRenderController : MonoBehaviour
    {
        public int SortingOrder;
        public string SortingLayer = "Default";
        public CubismSortingMode SortingMode = CubismSortingMode.BackToFrontZ;
    }
}
