/*
 * Empty component; UiAnimation stops gathering transitions at any child carrying it.
 */
using UnityEngine;

namespace Fenvaria
{
    public class UiPresenter : MonoBehaviour
    {
        void Start()
        {
        }

        void Update()
        {
        }
    }
}
