/*
 * Shows a row of up to ten numbered page buttons, plus first, previous, next and last controls,
 * for pages 1 to MaxPage. Every navigation path goes through ChangedPage, which picks the first
 * visible page, fills curPages with the visible numbers, and restyles or hides the ten buttons. A
 * numbered button's slot index is turned back into a page number through curPages. Setting MaxPage
 * resets to page 1 without raising OnPageClick, so it has to be set before any button works.
 * OnPageClick is raised by the click handlers and GotoPage, not by the public step methods.
 */
using System.Windows.Controls;
using System.Windows.Media;
using MHW.Mod;
namespace WpfModBox {
    public delegate void OnPageClick(int page);

    public partial class Pager:UserControl {
        public event OnPageClick OnPageClick;

        /// <summary>
        /// Slot i of this array shows curPages[i], and the pageN handlers pass slot N-1, so the
        /// order must match the ten named buttons.
        /// </summary>
        private ImageButton[] btns;
        private int _MaxPage = 0;
        /// <summary>
        /// Page numbers currently shown, in slot order; it stays null until MaxPage is first set,
        /// which ChangePage checks for.
        /// </summary>
        private int[] curPages;
        private int curPage;

        private Brush curBg, otherBg;
        public int MaxPage {
            get {
                return _MaxPage;
            }
            set {
                _MaxPage = value;
                ChangedPage(1);
            }
        }
        /// <summary>
        /// Chooses between the sliding window (true, the default set in the constructor) and fixed
        /// blocks of ten.
        /// </summary>
        public bool DynamicPage { get; set; }
        public Pager() {
            DynamicPage = true;
              curBg = new SolidColorBrush(Color.FromArgb(0X80, 112, 102, 82));
              otherBg = new SolidColorBrush(Color.FromArgb(0Xb0,160,150,130));
            InitializeComponent();
            // Built after InitializeComponent, because the named buttons are only assigned by that
            // call.
            btns = new ImageButton[] {
            page1, page2, page3, page4, page5, page6, page7, page8, page9, page10
        };
        }

        private void ChangedPage(int cur = 1) {
            this.curPage = cur;
            int begin;
            // Sliding window that normally starts four pages before the current one: page 12 of 30
            // shows 8 to 17. Near the start it clamps, so page 3 shows 1 to 10, and near the end
            // it shows the last ten, so page 26 of 30 shows 21 to 30.
            if (DynamicPage){
                 begin = MaxPage-curPage < 5 ? GetPage(MaxPage - 10 + 1) : GetPage(curPage - 5 + 1);
            }else {
                 // In fixed blocks, a multiple of ten stays in its own block, so page 20 starts at
                 // 11 while page 23 starts at 21.
                 if (cur % 10 == 0) {
                     begin = GetPage(((cur/ 10) -1)* 10 + 1);
                } else {
                    begin = GetPage(cur/ 10 * 10 + 1);
                    // Past the first block, a short last block is pulled back to show ten pages:
                    // with 25 pages, page 23 starts at 25-10+1 = 16 and shows 16 to 25. The
                    // multiple-of-ten branch skips this, so page 20 of 25 still shows 11 to 20.
                    if (begin > 10) {
                        if (MaxPage - begin + 1 < 10) {
                            begin = MaxPage - 10 + 1;
                        }
                    }
                }
            }
           
            // The array is capped at ten and can be shorter: with MaxPage 5 the window starts at 1
            // and fills five slots. With MaxPage 0, GetPage still returns 1, so rest is 0 and
            // every button is collapsed.
            int rest = MaxPage - begin + 1;
            curPages = new int[rest > 10 ? 10 : rest];
            for (int p = begin, i = 0; p <= MaxPage && i < 10; p++, i++) {
                curPages[i] = p;
            }

            for (int i = 0; i < curPages.Length && i < btns.Length; i++) {
                int page = curPages[i];
                if (page == this.curPage) {
                    btns[i].EnableHover = false;
                    btns[i].Background = curBg;
                } else {
                    btns[i].EnableHover = true;
                    btns[i].Background = otherBg;
                }
                btns[i].Text = page + "";
                btns[i].Visibility = System.Windows.Visibility.Visible;
            }
            // Slots beyond the visible count are collapsed, so numbers left from a longer window
            // disappear.
            for (int i = curPages.Length; i < btns.Length; i++) {
                btns[i].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clamps to 1..MaxPage and tests the low bound first, so with MaxPage 0 it yields 1 rather
        /// than 0.
        /// </summary>
        private int GetPage(int page) {
            if (page <= 0) {
                return 1;
            }
            if (page > MaxPage) {
                return MaxPage;
            }
            return page;
        }
        /// <summary>
        /// Each step method returns the new page, or -1 when it cannot move, and only re-renders;
        /// the caller decides whether to raise OnPageClick.
        /// </summary>
        public int NextPage() {
            if (curPage < MaxPage) {
                int next = curPage + 1;
                ChangedPage(next);
                return next;
            }
            return -1;
        }

      
        public int LastPage() {
            if (curPage < MaxPage) {
                int next = MaxPage;
                ChangedPage(next);
                return next;
            }
            return -1;
        }
        /// <summary>
        /// Goes to page 1 whenever there is more than one page, even if page 1 is already current;
        /// with one page or none it returns -1.
        /// </summary>
        public int FirstPage() {
            if (1 < MaxPage) {
                int next = 1;
                ChangedPage(next);
                return next;
            }
            return -1;
        }
        public int UpPage() {
            if (curPage > 1) {
                int next = curPage - 1;
                ChangedPage(next);
                return next;
            }
            return -1;
        }

        /// <summary>
        /// The -1 result is filtered out, so OnPageClick fires only when a move happened.
        /// </summary>
        private void last_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            int page = LastPage();
            if (page > 0) {
                OnPageClick?.Invoke(page);
            }
        }

        private void next_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            int page = NextPage();
            if (page > 0) {
                OnPageClick?.Invoke(page);
            }
        }

        private void first_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            int page = FirstPage();
            if (page > 0) {
                OnPageClick?.Invoke(page);
            }
        }

        private void uppage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            int page = UpPage();
            if (page > 0) {
                OnPageClick?.Invoke(page);
            }
        }

        /// <summary>
        /// Unlike the step methods, this raises OnPageClick itself, even when page is already
        /// current; out-of-range pages return false and change nothing.
        /// </summary>
        public bool GotoPage(int page) {
            if (page > 0 && page <= MaxPage) {
                ChangedPage(page);
                OnPageClick?.Invoke(page);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Indices at or past curPages.Length belong to collapsed slots and are ignored.
        /// </summary>
        private void ChangePage(int index) {
            if (curPages != null && index < curPages.Length) {
                int page = curPages[index];
                GotoPage(page);
            } 
        }

        private void page1_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(0);
        }

        private void page2_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(1);
        }

        private void page3_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(2);
        }

        private void page4_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(3);
        }

        private void page5_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(4);
        }

        private void page6_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(5);
        }

        private void page7_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(6);
        }

        private void page8_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(7);
        }

        private void page9_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(8);
        }

        private void page10_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ChangePage(9);
        }
    }
    
}
