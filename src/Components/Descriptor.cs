using UltraNightmare.UIComponents;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UltraNightmare.Components
{
    /// <summary>
    /// Added by the run panel to each setting row. While the pointer is over the row, the panel's
    /// tooltip shows descriptorText; when it leaves, the tooltip hides.
    /// </summary>
    public class Descriptor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string descriptorText;

        public void OnPointerEnter(PointerEventData eventData)
        {
            UltraNightmareMainPanel.Descriptor.text = descriptorText;
            UltraNightmareMainPanel.Descriptor.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UltraNightmareMainPanel.Descriptor.gameObject.SetActive(false);
        }
    }
}
