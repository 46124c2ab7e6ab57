// Stand-in for the UI_VerticalPoolScroll pooled list (UnityEngine.UI.Extensions): one pooled row per data item, filled through the item's OnChange(GameObject).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.UI.Extensions
{
    public class UI_VerticalPoolScroll : MonoBehaviour
    {
        public GameObject itemPrefab;
        public RectTransform content;

        private readonly List<GameObject> items = new List<GameObject>();

        /// <summary>
        /// Shows one row for each item and has the item fill it through OnChange(GameObject) (the
        /// game's DataInfo, which this library cannot name). Nothing is drawn, so every row counts
        /// as in view; rows are reused from earlier calls and new ones made from itemPrefab.
        /// </summary>
        public void Init<T>(List<T> data)
        {
            ResetComponent();
            Transform parent = content != null ? content : transform;
            for (int i = 0; i < data.Count; i++)
            {
                if (i == items.Count)
                    items.Add(Instantiate(itemPrefab, parent, false));
                items[i].SetActive(true);
                MethodInfo onChange = typeof(T).GetMethod("OnChange") ?? data[i].GetType().GetMethod("OnChange");
                onChange.Invoke(data[i], new object[] { items[i] });
            }
        }

        public void ResetComponent()
        {
            foreach (GameObject item in items)
                item.SetActive(false);
        }

        public List<GameObject> GetItems()
        {
            return items;
        }
    }
}
