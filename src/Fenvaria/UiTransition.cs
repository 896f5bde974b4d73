/*
 * Base for RectTransform transitions; Trigger returns null here, answering no trigger.
 */
using UnityEngine;

namespace Fenvaria
{
    [RequireComponent(typeof(RectTransform))]
    public class UiTransition : MonoBehaviour
    {
        public virtual LTDescr Trigger(string what)
        {
            return null;
        }
    }
}
