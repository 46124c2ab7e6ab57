// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions ScrollSnapBase, HorizontalScrollSnap): keeps the page index over the children of the screens container; nothing scrolls on screen.
namespace UnityEngine.UI.Extensions
{
    public class ScrollSnapBase : MonoBehaviour
    {
        // Public here; the game sets these two, which the package keeps internal.
        public RectTransform _screensContainer;
        public int _currentPage;
        public int StartingScreen;

        public int CurrentPage
        {
            get { return _currentPage; }
        }

        // The pages are the children of the scroll rect's content, as in the package.
        private void Awake()
        {
            ScrollRect scrollRect = GetComponent<ScrollRect>();
            if (_screensContainer == null && scrollRect != null)
                _screensContainer = scrollRect.content;
        }

        private void Start()
        {
            _currentPage = StartingScreen;
        }

        public void NextScreen()
        {
            if (_currentPage < _screensContainer.childCount - 1)
                _currentPage++;
        }

        public void PreviousScreen()
        {
            if (_currentPage > 0)
                _currentPage--;
        }
    }

    public class HorizontalScrollSnap : ScrollSnapBase
    {
        // Lays the pages out again and shows the current page; with nothing drawn only the page is kept in range.
        public void UpdateLayout()
        {
            if (_currentPage > _screensContainer.childCount - 1)
                _currentPage = _screensContainer.childCount - 1;
        }
    }
}
