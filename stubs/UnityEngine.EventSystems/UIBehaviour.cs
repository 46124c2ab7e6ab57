// Stand-in for Unity UI (UnityEngine.EventSystems.UIBehaviour): the base of every UI component.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // UI components need a RectTransform, so the object's Transform becomes one, as Unity does when one is added.
        private void Awake()
        {
            gameObject.AddComponent<RectTransform>();
        }
    }
}
