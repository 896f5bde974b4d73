/*
 * A UI Graphic whose vertex fill adds nothing, so it draws no geometry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria
{
    public class DummyGraphic : Graphic
    {
        protected override void OnFillVBO(List<UIVertex> vbo)
        {
            // Nothing to do here...
        }
    }
}
