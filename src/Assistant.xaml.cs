/*
 * Drives a resource browser window with a tree of categories and tags on the left and a data grid
 * (dg1) of folders and files on the right. The data comes from three server lists, cached in
 * categories, tagList and resourcesList. The first LoadData call fetches all three in parallel on
 * thread-pool workers and waits for every one; later calls reload only the lists they are asked
 * for. Expanding or clicking a tree item rebuilds its children from those caches and fills the
 * grid through LoadChildren, LoadXTag or ShowRes. Upload, delete, rename, copy, cut and paste post
 * to server endpoints, then reload the caches and adjust the "(n)" badges through UpdateItem.
 * Fields such as selectedItem, expanded, selectedResource, copiedItem and the is_copy, is_cut and
 * is_rename flags carry context from one UI event to the next, so most handlers rely on an earlier
 * click or right-click.
 */
using LayuiWPFStyle;
using Microsoft.Win32;
using Newtonsoft.Json;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Vlc.DotNet.Wpf;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// Assistant.xaml 的交互逻辑
    /// </summary>
    public partial class Assistant : LayWindow
    {
        /// <summary>
        /// 按钮
        /// </summary>
        Button btn;
        /// <summary>
        /// 文本框
        /// </summary>
        TextBox textBox;
        /// <summary>
        /// Read-only title text ("title2") of the selected grid row's template; rename_Click hides
        /// it in favour of textBox, and title_LostFocus shows it again after a successful rename.
        /// </summary>
        TextBlock myBlock;

        /// <summary>
        /// Edit box of the most recently built tree item. CreateTreeItem overwrites it on every
        /// call, so add_Click and add2_Click can focus it right after creating a new folder item;
        /// Item_LostFocus sets it to null once a commit finishes.
        /// </summary>
        TextBox myTextBox; // 树菜单文本框
        /// <summary>
        /// 选中的资源
        /// </summary>
        Resource selectedResource;
        /// <summary>
        /// 行
        /// </summary>
        DataGridRow rowContainer;
        /// <summary>
        /// 监听video
        /// </summary>
        public VlcVideoSourceProvider sourceProvider;//可以监听DirectX 后台呈现目标并将其转换为WPF图像的视频源提供程序。使用WPF框架的ImageBrush控件在VisualBrush中呈现。
        /// <summary>
        /// 选中内容
        /// </summary>
        private string selectedContent;
        /// <summary>
        /// 类型列表
        /// </summary>
        List<Category> categories = new List<Category>();
        /// <summary>
        /// 业务类型列表
        /// </summary>
        List<XTag> tagList = new List<XTag>();
        /// <summary>
        /// 资源列表
        /// </summary>
        List<Resource> resourcesList = new List<Resource>();
        /// <summary>
        /// 业务类型字典
        /// </summary>
        Dictionary<long, List<XTag>> tagDic = new Dictionary<long, List<XTag>>();
        /// <summary>
        /// 选择资源名字符串
        /// </summary>
        private string resource_name = string.Empty;
        /// <summary>
        /// 选中框
        /// </summary>
        TreeViewItem selectedItem;
        /// <summary>
        /// Tree item picked as the copy or cut source: the folder itself for a folder copy, or the
        /// folder that held the file for a file copy. Paste compares it with the target, and after
        /// a cut it lowers this item's badge.
        /// </summary>
        TreeViewItem copiedItem;
        /// <summary>
        /// 业务类型名
        /// </summary>
        private Dictionary<long, List<string>> tagNameDic = new Dictionary<long, List<string>>();
        /// <summary>
        /// 是否复制
        /// </summary>
        bool is_copy = false;
        /// <summary>
        /// 是否剪切
        /// </summary>
        bool is_cut = false;
        /// <summary>
        /// 重命名
        /// </summary>
        bool is_rename = false;
        /// <summary>
        /// 鼠标右键
        /// </summary>
        TreeViewItem expanded = null;
        /// <summary>
        /// 复制资源
        /// </summary>
        Resource copiedResource = new Resource();
        /// <summary>
        /// 父窗口
        /// </summary>
        MainWindow mainWindow;

        /// <summary>
        /// Guard shared by Item_Selected and treeView_Expanded. Item_Selected clears it while it
        /// handles a click so that a nested Selected event is ignored, and treeView_Expanded only
        /// repaints item backgrounds while it is true.
        /// </summary>
        bool is_change = true;
        /// <summary>
        /// Lets only the first LoadData call, made by the constructor, take the parallel path that
        /// fetches all three lists whatever the flags say.
        /// </summary>
        bool is_first_time = true;
        public Assistant()
        {
            InitializeComponent();
            // A MainWindow must already be open, because FirstOrDefault yields null otherwise and
            // the size lines below dereference it.
            mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            // The window is sized from the main window; for example, a 1000 x 800 main window
            // gives a window 900 wide and 680 high.
            this.Height = mainWindow.Height * 0.85;
            this.Width = mainWindow.Width * 0.9;

            // The personal root gets a synthetic tag. The rest of the class recognises this root
            // by tagId 9730 and its subtree by categoryId 1000, for example in UpdateItem, ShowRes
            // and the right-click handler.
            XTag cloudTag = new XTag() { categoryId = 1000, status = 0, tagId = 9730, tagName = "我的云盘" };
            personal.Tag = cloudTag;

            // This root is not built by CreateTreeItem, so the right-click handler that every
            // created item gets has to be attached here by hand.
            personal.PreviewMouseRightButtonDown += new MouseButtonEventHandler(TreeViewItem_PreviewMouseRightButtonDown);

            // As the first call, this takes the is_first_time path: all three lists are fetched in
            // parallel and the constructor blocks until they arrive, so LayWindow_Loaded can build
            // the tree from filled caches.
            LoadData(true, true, true);
        }

        #region 结构树
        /// <summary>
        /// Expands a Category item. If the category has child categories, they become the item's
        /// tree children and also the grid's folder rows; a leaf category falls through to
        /// LoadXTag, which lists its top-level tags. All work runs inside Dispatcher.Invoke, so the
        /// tree and grid are touched on the UI thread whichever thread calls it.
        /// </summary>
        private void LoadChildren(TreeViewItem tv)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                var category = tv.Tag as Category;
                // Ids are compared through their string forms. A null parentId, which marks a
                // top-level category, gives an empty string and so never matches.
                var list = categories.FindAll(c => c.parentId.ToString().Equals(category.categoryId.ToString()));
                if (list != null && list.Count > 0)
                {
                    List<Resource> resources = new List<Resource>();
                    // Children are ordered by sort; categories without a sort value come first,
                    // because OrderBy places null before numbers.
                    list = list.OrderBy(c => c.sort).ToList();
                    // Clearing also removes the "加载中..." placeholder that CreateTreeItem adds to
                    // every new item.
                    tv.Items.Clear();
                    foreach (var item in list)
                    {
                        var list2 = categories.FindAll(c => c.parentId.ToString().Equals(item.categoryId.ToString()));
                        int count = 0;
                        // The "(n)" badge shows the number of child categories, or, for a leaf
                        // category, the number of its top-level tags (parentId null); a leaf with
                        // 3 such tags shows "(3)".
                        if (list2.Count == 0)
                        {
                            var list3 = tagList.FindAll(z => z.parentId == null && z.categoryId == item.categoryId);
                            if (list3 != null && list3.Count > 0)
                            {
                                count = list3.Count;
                            }
                        }
                        else
                        {
                            count = list2.Count;
                        }
                        // One folder row per child category. The Type setter turns "folder" into
                        // the folder icon path, and Size "0" makes the Size setter store an empty
                        // string, so no size is shown.
                        Resource res = new Resource()
                        {
                            categoryId = item.categoryId,
                            title = item.categoryName,
                            Type = "folder",
                            resourceType = "folder",
                            Size = "0",
                            userName = "星辰学苑",
                        };
                        resources.Add(res);
                        tv.Items.Add(CreateTreeItem(item, count));
                    }
                    // The grid is replaced only on this branch. On the leaf branch LoadXTag
                    // replaces it instead, unless the category has no tags at all.
                    dg1.ItemsSource = new ObservableCollection<Resource>(resources);
                }
                else
                {
                    LoadXTag(tv); // 动态获取资源类型目录
                }
            }));
        }
        /// <summary>
        /// Loads the method.
        /// </summary>
        private void CreateMedia()
        {
            // Creates the VLC video source provider bound to this window's dispatcher and points
            // it at the application base directory for the VLC libraries; any failure goes to
            // GlobalAll.HandleException.
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                sourceProvider = new VlcVideoSourceProvider(this.Dispatcher);
                sourceProvider.CreatePlayer(directoryInfo);
            }
            catch (Exception ex)
            {
                GlobalAll.HandleException(ex);
            }
        }
        /// <summary>
        /// Disposes the player.
        /// </summary>
        public void DisposePlayer()
        {
            try
            {
                // Clearing the field after disposal lets open_Click see null and build a fresh
                // provider the next time a large video is opened; LayWindow_Closing calls this
                // method.
                if (sourceProvider != null)
                {
                    sourceProvider.Dispose();
                    sourceProvider = null;
                }
            }
            catch (Exception ex)
            {
                GlobalAll.HandleException(ex);
            }
        }
        /// <summary>
        /// 加载业务类型
        /// </summary>
        private void LoadXTag(TreeViewItem tv)
        {
            // Lists the top-level tags (parentId null) of the Category in tv.Tag as tree children
            // and as folder rows in the grid, each row with its total file size. The items are
            // cleared first, so an empty result leaves the item with no children and the grid as
            // it was.
            tv.Items.Clear();
            var category = tv.Tag as Category;
            var list = tagList.FindAll(c => c.categoryId.ToString().Equals(category.categoryId.ToString()));
            if (list == null || list.Count == 0) return;
            var list2 = list.FindAll(c => c.parentId == null);
            if (list2 != null && list2.Count > 0)
            {
                list2 = list2.OrderBy(c => c.sort).ToList();
            }
            List<Resource> resources = new List<Resource>();
            foreach (var item in list2)
            {
                // The badge counts the direct child tags plus the resources attached directly to
                // this tag; deeper levels are not included.
                var list3 = tagList.FindAll(c => c.categoryId.ToString().Equals(item.categoryId.ToString()) && c.parentId == item.tagId);
                List<Resource> list4 = GetTagResources(item);
                double res = 0;
                foreach (var res1 in list4)
                {
                    if (!string.IsNullOrEmpty(res1.Size))
                    {
                        // Size holds the text made by the Resource.Size setter, such as "1.50 M".
                        // Dropping the last two characters leaves "1.50", which is read as
                        // megabytes.
                        double size = double.Parse(res1.Size.Substring(0, res1.Size.Length - 2));
                        res += size;
                    }
                }
                // The megabyte total is turned back into bytes so that the Size setter reformats
                // it. Files of 1.50 M and 2.25 M give 3.75, then 3932160 bytes, shown as "3.75 M";
                // a total of 0 becomes "0" and shows nothing.
                res = res * 1024 * 1024;
                Resource res2 = new Resource()
                {
                    categoryId = item.categoryId,
                    title = item.tagName,
                    tagId = item.tagId,
                    Type = "folder",
                    resourceType = "folder",
                    Size = res.ToString(),
                    userName = item.userId.ToString().Equals(GlobalAll.user.userId) ? GlobalAll.user.userName : "星辰学苑",
                };
                resources.Add(res2);
                tv.Items.Add(CreateTreeItem(item, list3.Count + list4.Count));
            }
            dg1.ItemsSource = new ObservableCollection<Resource>(resources);
        }
        /// <summary>
        /// 加载业务类型
        /// </summary>
        private void LoadXTag2(TreeViewItem tv)
        {
            // Fills the personal root with the current user's direct subfolders of the tag in
            // tv.Tag, sorted by sort, and sets the root's badge in personal2. When the user has no
            // subfolders, it returns early and personal2 keeps its previous text.
            tv.Items.Clear();
            var tag = tv.Tag as XTag;
            // tagId.Equals(parentId) compares against a boxed long?, so tags whose parentId is
            // null never match; userId is matched through its string form.
            var list = tagList.FindAll(c => tag.tagId.Equals(c.parentId) && GlobalAll.user.userId.Equals(c.userId.ToString()));
            if (list == null || list.Count == 0) return;
            list = list.OrderBy(c => c.sort).ToList();
            var list2 = resourcesList.FindAll(c => c.tagId != null && c.tagId == tag.tagId && c.userId.Equals(GlobalAll.user.userId));
            // The root badge counts the user's files directly in this tag plus the listed
            // subfolders; 2 files and 3 folders give "(5)".
            int count = list2.Count;
            count += list.Count;
            personal2.Text = "(" + count + ")";
            foreach (var item in list)
            {
                // tagNameDic maps a parent tag id to the names of its children. Item_LostFocus
                // reads it to refuse a duplicate folder name, so each name is added only once.
                if (tagNameDic.ContainsKey((long)item.parentId))
                {
                    var list3 = tagNameDic[(long)item.parentId];
                    if (!list3.Contains(item.tagName))
                        tagNameDic[(long)item.parentId].Add(item.tagName);
                }
                else
                {
                    tagNameDic[(long)item.parentId] = new List<string>();
                    tagNameDic[(long)item.parentId].Add(item.tagName);
                }
                // Children are created with a count of 0, so their badges read "(0)" until the
                // root is expanded and treeView_Expanded rebuilds them with real counts.
                tv.Items.Add(CreateTreeItem(item, 0));
            }
        }
        /// <summary>
        /// Refreshes the cached category, tag and resource lists from the server. The first call
        /// starts three thread-pool workers (ThreadMethod), one per list, and blocks until all
        /// three signal. Later calls fetch only the lists whose flag is true, one after another on
        /// the dispatcher, each blocking on .Result until its POST returns.
        /// </summary>
        private void LoadData(bool loadCategories=false, bool loadTags = false, bool loadResources = false)
        {
            try
            {
                if (is_first_time)
                {
                    is_first_time = false;
                    // One event per worker; ThreadMethod sets it once its list is stored.
                    List<ManualResetEvent> mres = new List<ManualResetEvent>();
                    for (int i = 0; i < 3; i++)
                    {
                        ManualResetEvent mr = new ManualResetEvent(false);
                        mres.Add(mr);
                        Param param = new Param();
                        param.mrEvent = mr;
                        param.taskIndex = i;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadMethod), param);
                    }
                    foreach (var mr in mres.ToArray())
                    {
                        // WaitAny over a one-handle array waits for that single event, so the loop
                        // ends only after every worker has signalled.
                        WaitHandle.WaitAny(new WaitHandle[] { mr });
                    }
                }else
                {
                    if (loadCategories){
                        // When called from the UI thread, Dispatcher.Invoke runs the delegate
                        // inline, so the request blocks the UI until it completes.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            string getCategoryUri = "schoolApp/cms/category/list";
                            var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<Category>>>(getCategoryUri, new Category() { status = 0 })).Result;
                            // A list is replaced only when the server returns rows; an empty
                            // result keeps the previous cache.
                            if (response.Data != null && response.Data.Count > 0)
                            {
                                categories.Clear();
                                categories.AddRange(response.Data);
                            }
                        }));
                    }
                    
                    if (loadTags)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            string getCategoryUri = "schoolApp/cms/xTags/list";
                            var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<XTag>>>(getCategoryUri, new XTag() { status = 0 })).Result;
                            if (response.Data != null && response.Data.Count > 0)
                            {
                                tagList.Clear();
                                tagList.AddRange(response.Data);
                            }
                        }));
                    }
                    
                    if (loadResources)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            string getCategoryUri = "schoolApp/cms/resource/list";
                            var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<Resource>>>(getCategoryUri, new Resource() { status = 0 })).Result;
                            if (response.Data != null && response.Data.Count > 0)
                            {
                                resourcesList.Clear();
                                resourcesList.AddRange(response.Data);
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported and the whole window closes.
                GlobalAll.HandleException(ex);
                this.Close();
            }
        }

        /// <summary>
        /// Worker for the first LoadData call. taskIndex 0, 1 and 2 fetch categories, tags and
        /// resources respectively and write them into the shared lists from a pool thread.
        /// </summary>
        private void ThreadMethod(Object obj)
        {
            Param param = (Param)obj;
            if (param.taskIndex == 0)
            {
                string getCategoryUri = "schoolApp/cms/category/list";
                var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<Category>>>(getCategoryUri, new Category() { status = 0 })).Result;
                if (response.Data != null && response.Data.Count > 0)
                {
                    categories.Clear();
                    categories.AddRange(response.Data);
                }
            }
            else if (param.taskIndex == 1)
            {
                string getCategoryUri = "schoolApp/cms/xTags/list";
                var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<XTag>>>(getCategoryUri, new XTag() { status = 0 })).Result;
                if (response.Data != null && response.Data.Count > 0)
                {
                    tagList.Clear();
                    tagList.AddRange(response.Data);
                }
            }
            else if (param.taskIndex == 2)
            {
                string getCategoryUri = "schoolApp/cms/resource/list";
                var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<Resource>>>(getCategoryUri, new Resource() { status = 0 })).Result;
                if (response.Data != null && response.Data.Count > 0)
                {
                    resourcesList.Clear();
                    resourcesList.AddRange(response.Data);
                }
            }
            // Releases the LoadData loop that waits on this worker's event; it is reached after
            // the fetch for every taskIndex.
            param.mrEvent.Set();
        }
        #endregion

        /// <summary>
        /// 展开结构树
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeView_Expanded(object sender, RoutedEventArgs e)
        {
            // Runs for the Expanded event and for direct calls with e null, where sender is the
            // item itself. The work is queued with BeginInvoke, so it happens after the caller
            // returns. It moves the highlight to the item and then reloads it: Category items
            // through LoadChildren, tag items by rebuilding their subfolders and filling the grid
            // through ShowRes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                dg1.Visibility = Visibility.Visible;
                BrushConverter bc = new BrushConverter();

                // Both roots lose their highlight before the new item is coloured.
                share.Background = new SolidColorBrush(Colors.White); // 白色
                share.Foreground = new SolidColorBrush(Colors.Black); // 黑色
                personal.Background = new SolidColorBrush(Colors.White); // 白色
                personal.Foreground = new SolidColorBrush(Colors.Black); // 黑色

                if (selectedItem != null)
                {
                    // While Item_Selected holds is_change false, the old and new highlights are
                    // left to it.
                    if (is_change)
                    {
                        selectedItem.Background = new SolidColorBrush(Colors.White);
                        selectedItem.Foreground = new SolidColorBrush(Colors.Black);
                    }
                }
                if (e != null)
                {
                    // For a routed event the item is e.Source. The expanded field is also the
                    // target that add_Click and paste_Click use later.
                    expanded = e.Source as TreeViewItem;
                }
                else
                {
                    expanded = sender as TreeViewItem;
                }
                if (is_change)
                {
                    expanded.Background = (Brush)bc.ConvertFrom("#0bc99d");
                }
                selectedItem = expanded;
                // A tag item with a null categoryId only gets the highlight; neither branch below
                // runs for it.
                var tag = expanded.Tag as XTag;
                if (tag == null)
                {
                    var category = expanded.Tag as Category;
                    if (category != null)
                    {
                        LoadChildren(expanded);
                    }
                }
                else if (tag != null && tag.categoryId != null)
                {
                    // 展开树目录
                    List<XTag> list = null;
                    // Subfolders are rebuilt only when the item already has children, which
                    // includes the loading placeholder. An item with no children keeps list null,
                    // and ShowRes then shows its files only.
                    if (expanded.Items.Count > 0)
                    {
                        expanded.Items.Clear();
                        list = tagList.FindAll(c => c.categoryId == tag.categoryId && c.parentId == tag.tagId);
                        // Under the personal category (1000), only the current user's folders are
                        // kept.
                        if (tag.categoryId.ToString().Equals("1000")) // 我的云盘
                        {
                            list = list.FindAll(c => c.userId.ToString().Equals(GlobalAll.user.userId));
                        }

                        if (list != null && list.Count > 0)
                        {
                            var list2 = list.OrderBy(c => c.sort).ToList();
                            foreach (var item1 in list2)
                            {
                                var list3 = tagList.FindAll(c => c.categoryId == item1.categoryId && c.parentId == item1.tagId);
                                var list4 = GetTagResources(item1);
                                // Badge = files attached to the subfolder plus its own subfolders.
                                int num = list4.Count;
                                if (list3 != null && list3.Count > 0)
                                {
                                    num += list3.Count;
                                }
                                // Same tagNameDic bookkeeping as in LoadXTag2, so the names under
                                // this parent are known for duplicate checks.
                                if (tagNameDic.ContainsKey((long)item1.parentId))
                                {
                                    var list5 = tagNameDic[(long)item1.parentId];
                                    if (!list5.Contains(item1.tagName))
                                        tagNameDic[(long)item1.parentId].Add(item1.tagName);
                                }
                                else
                                {
                                    tagNameDic[(long)item1.parentId] = new List<string>();
                                    tagNameDic[(long)item1.parentId].Add(item1.tagName);
                                }
                                expanded.Items.Add(CreateTreeItem(item1, num));
                            }
                        }
                    }
                    // Passing the subfolder list puts folder rows before the files in the grid.
                    ShowRes(tag, list);
                    Common.DoEvents();
                }

            }));
        }

        /// <summary>
        /// 查询资源数目
        /// </summary>
        /// <param name="xTag"></param>
        /// <returns></returns>
        List<Resource> GetTagResources(XTag xTag)
        {
            // Returns only resources attached directly to the tag, taken from the cached
            // resourcesList; files in subfolders are not included.
            return resourcesList.FindAll(c => c.tagId != null && c.tagId == xTag.tagId); // 查询xTag的业务类型的资源
        }

        /// <summary>
        /// 显示资源
        /// </summary>
        /// <param name="xTag"></param>
        /// <param name="xTags"></param>
        private void ShowRes(XTag xTag, List<XTag> xTags = null)
        {
            // Fills the grid for one tag: a folder row for each tag in xTags, with its summed size
            // and owner, followed by the cached resources of xTag ordered by id. Everything runs
            // inside Dispatcher.Invoke.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Resource resource = new Resource();
                // This Resource only carries filter values. Its userId is set just for the
                // personal category, which limits the files to the current user's own.
                if (xTag.categoryId == 1000)
                {
                    resource.userId = GlobalAll.user.userId;
                }
                List<Resource> objs = new List<Resource>();
                if (xTags != null)
                {
                    foreach (var item in xTags)
                    {
                        var list4 = GetTagResources(item);
                        double res = 0;
                        foreach (var res1 in list4)
                        {
                            if (!string.IsNullOrEmpty(res1.Size))
                            {
                                // Same size parsing as in LoadXTag: "2.25 M" counts as 2.25 MB,
                                // the values are summed, and the total is converted back to bytes
                                // for the Size setter.
                                double size = double.Parse(res1.Size.Substring(0, res1.Size.Length - 2));
                                res += size;
                            }
                        }
                        res = res * 1024 * 1024;
                        Resource res2 = new Resource()
                        {
                            tagId = item.tagId,
                            categoryId = item.categoryId,
                            title = item.tagName,
                            Type = "folder",
                            resourceType = "folder",
                            Size = res.ToString(),
                            userName = item.userId.ToString().Equals(GlobalAll.user.userId) ? GlobalAll.user.userName : "星辰学苑",
                        };
                        objs.Add(res2);
                    }
                }
                resource.tagId = xTag.tagId;
                resource.status = 0;
                try
                {
                    var tagResources = resourcesList.FindAll(c => c.tagId != null && c.tagId == xTag.tagId);
                    // refresh_Click passes a tag with only tagId set, so its categoryId is null
                    // and this user filter does not apply.
                    if (!string.IsNullOrEmpty(resource.userId))
                    {
                        tagResources = tagResources.FindAll(c => c.userId.Equals(resource.userId));
                    }
                    if (tagResources != null && tagResources.Count > 0)
                    {
                        // Rows are ordered by the id string; ids made in this class start with the
                        // date and then the epoch-millisecond count.
                        tagResources = tagResources.OrderBy(c => c.id).ToList();
                        objs.AddRange(tagResources);
                        // Folder rows stay first because objs already holds them when the files
                        // are appended.
                        dg1.ItemsSource = new ObservableCollection<Resource>(objs);
                    }
                    else
                    {
                        if (objs.Count > 0)
                        {
                            dg1.ItemsSource = new ObservableCollection<Resource>(objs);
                        }
                        else
                        {
                            // An empty collection, not null, so the grid is cleared.
                            dg1.ItemsSource = new ObservableCollection<Resource>();
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalAll.HandleException(ex);
                    this.Close();
                }
            }));
        }
        /// <summary>
        /// 资源树
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private TreeViewItem CreateTreeItem(Object o, int num, bool modify = false)
        {
            // Builds a tree item for o, which must be a Category or an XTag. The header is a
            // vertical panel holding two rows: sp1 (icon, an editable TextBox named "edit", count)
            // for editing and sp2 (icon, TextBlock, count) for display; modify decides which row
            // shows. Item_LostFocus, UpdateItem and rename2_Click find these rows by name and
            // their children by index, so that order must be kept.
            var category = o as Category;
            string text = string.Empty;
            if (category != null)
            {
                text = category.categoryName;
            }
            else
            {
                var xTag = o as XTag;
                text = xTag.tagName;
            }
            TreeViewItem tv = new TreeViewItem();
            StackPanel sp1 = new StackPanel();
            sp1.Name = "sp1";
            sp1.Orientation = Orientation.Horizontal;
            Image imag = new Image();
            imag.Source = new BitmapImage(new Uri("pack://application:,,,/image/folder.png"));
            imag.Width = 15;
            imag.Height = 15;
            imag.VerticalAlignment = VerticalAlignment.Center;
            imag.HorizontalAlignment = HorizontalAlignment.Center;
            imag.Margin = new Thickness(0, 0, 3, 0);
            sp1.Children.Add(imag);

            // The field is overwritten on every call, so after a loop it refers to the last item
            // built.
            myTextBox = new TextBox();
            myTextBox.FontSize = 14;
            myTextBox.IsReadOnly = false;
            myTextBox.BorderBrush = null;
            myTextBox.Name = "edit";
            myTextBox.BorderThickness = new Thickness(0);// 边距
            BrushConverter bc = new BrushConverter();
            myTextBox.Background = (Brush)bc.ConvertFrom("#ffffff"); // 背景颜色
            myTextBox.Foreground = (Brush)bc.ConvertFrom("#000000"); // 前景颜色
            myTextBox.Text = text; // 设置初始文本
            myTextBox.VerticalAlignment = VerticalAlignment.Center;
            sp1.Children.Add(myTextBox);

            TextBlock block = new TextBlock();
            block.Foreground = new SolidColorBrush(Colors.Gray);
            block.FontSize = 14;
            // UpdateItem parses this "(n)" form back when it changes a count.
            block.Text = "(" + num.ToString() + ")";
            block.VerticalAlignment = VerticalAlignment.Center;
            sp1.Children.Add(block);

            StackPanel sp2 = new StackPanel();
            sp2.Orientation = Orientation.Horizontal;
            sp2.Name = "sp2";
            Image imag2 = new Image();
            imag2.Source = new BitmapImage(new Uri("pack://application:,,,/image/folder.png"));
            imag2.Width = 15;
            imag2.Height = 15;
            imag2.VerticalAlignment = VerticalAlignment.Center;
            imag2.HorizontalAlignment = HorizontalAlignment.Center;
            imag2.Margin = new Thickness(0, 0, 3, 0);
            sp2.Children.Add(imag2);
            TextBlock block2 = new TextBlock();
            block2.Text = text;
            block2.FontSize = 14;
            block2.VerticalAlignment = VerticalAlignment.Center;
            sp2.Children.Add(block2);

            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Vertical;
            sp.Name = "spMain";

            TextBlock block2s = new TextBlock();
            block2s.Foreground = new SolidColorBrush(Colors.Gray);
            block2s.FontSize = 14;
            block2s.Text = "(" + num.ToString() + ")";
            block2s.VerticalAlignment = VerticalAlignment.Center;
            // The count block is sp2's third child (index 2), as in sp1, and UpdateItem writes the
            // same text to both.
            sp2.Children.Add(block2s);
            sp.Children.Add(sp1);
            sp.Children.Add(sp2);
            // modify is true for a new folder: the edit row shows with its name selected, so the
            // user can type over it.
            if (modify) // 是否进入修改类型名
            {
                sp1.Visibility = Visibility.Visible;
                sp2.Visibility = Visibility.Collapsed;
                myTextBox.SelectAll();
                myTextBox.Focus();
            }
            else
            {
                sp1.Visibility = Visibility.Collapsed;
                sp2.Visibility = Visibility.Visible;
            }
            tv.Header = sp;
            tv.Cursor = Cursors.Hand;
            // Every item gets the right-click menu handler, the lost-focus handler that commits a
            // new or renamed name, and the click handler.
            tv.PreviewMouseRightButtonDown += new MouseButtonEventHandler(TreeViewItem_PreviewMouseRightButtonDown);
            tv.Tag = o;
            tv.Style = Resources["DefaultTreeViewItem"] as Style;
            // The placeholder gives the item an expander and makes Items.Count positive, which
            // treeView_Expanded takes as the signal to rebuild the children; LoadChildren and
            // LoadXTag clear it.
            tv.Items.Add("加载中...");
            tv.LostFocus += new RoutedEventHandler(Item_LostFocus);
            tv.Selected += new RoutedEventHandler(Item_Selected);

            return tv;
        }
        /// <summary>
        /// 选中文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_Selected(object sender, RoutedEventArgs e)
        {
            // Turns a click on a tree item into expand or collapse plus a custom highlight,
            // instead of keeping WPF's own selection. Both roots are reset to white first.
            share.Background = new SolidColorBrush(Colors.White); // 白色
            share.Foreground = new SolidColorBrush(Colors.Black); // 黑色
            personal.Background = new SolidColorBrush(Colors.White); // 白色
            personal.Foreground = new SolidColorBrush(Colors.Black); // 黑色
            if (is_change)
            {
                is_change = false;
                BrushConverter bc = new BrushConverter();
                if (selectedItem != null)
                {
                    selectedItem.Background = new SolidColorBrush(Colors.White);
                    selectedItem.Foreground = new SolidColorBrush(Colors.Black);
                }

                // The Selected event bubbles, so the item actually clicked is taken from
                // OriginalSource; an event that is already handled stops here.
                TreeViewItem value = e.OriginalSource as TreeViewItem;
                if (value == null || e.Handled)
                {
                    return;
                }
                // Toggling IsExpanded on an item with children raises Expanded, which reaches
                // treeView_Expanded; an item without children gets the same reload through a
                // direct call.
                if (value.Items.Count > 0)
                {
                    value.IsExpanded = !value.IsExpanded;
                }
                else
                {
                    treeView_Expanded(value, null);
                }

                // Dropping WPF's selection means a later click on the same item raises Selected
                // again, and the custom background serves as the highlight.
                value.IsSelected = false;
                value.Background = (Brush)bc.ConvertFrom("#0bc99d");
                // Marking the event handled keeps ancestor items from treating the same bubbled
                // event as a click of their own.
                e.Handled = true;

                selectedItem = value;
                is_change = true;
            }
        }

        /// <summary>
        /// textbox失去焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Item_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits a tree item's name when it loses focus. With is_rename set, it renames the
            // existing tag through xTags/edit. Otherwise, if the item's edit row is showing, it
            // saves a newly created folder through xTags/add. In both cases the name must be
            // non-empty and not already used by a sibling recorded in tagNameDic.
            if (is_rename) // 重命名
            {
                // resource_name holds the name from before the edit, set by rename2_Click; while
                // it is empty, no rename is pending.
                if (string.IsNullOrEmpty(resource_name))
                {
                    return;
                }
                if (textBox != null)
                {
                    // textBox is the edit box that rename2_Click found inside the item's sp1 row.
                    string name = textBox.Text;
                    if (string.IsNullOrEmpty(name))
                    {
                        MessageBox.Show("标题不能为空");
                        return;
                    }
                    if (!name.Equals(resource_name))
                    {
                        var item1 = sender as TreeViewItem;
                        var xTag = item1.Tag as XTag;
                        var item2 = item1.Header as StackPanel;
                        var sp1 = Common.GetChildObject<StackPanel>(item2, "sp1");
                        // Only an item that is still in edit mode goes on; focus changes on other
                        // items end here.
                        if (sp1 == null || sp1.Visibility == Visibility.Collapsed)
                        {
                            return;
                        }
                        if (tagNameDic != null && tagNameDic.Count > 0)
                        {
                            // Siblings are looked up by the parent id. With "A" and "B" under tag
                            // 5, renaming a child of 5 to "B" is refused and the text is
                            // reselected.
                            if (tagNameDic.ContainsKey((long)xTag.parentId))
                            {
                                var list3 = tagNameDic[(long)xTag.parentId];
                                if (list3.Contains(name))
                                {
                                    MessageBox.Show("标题不能重复");
                                    textBox.SelectAll();
                                    return;
                                }
                            }
                        }
                        // The display row is switched back before the request; on failure the
                        // texts are set back to resource_name below.
                        sp1.Visibility = Visibility.Collapsed;
                        var sp2 = item2.Children[1] as StackPanel;
                        if (sp2 != null)
                        {
                            var txt = sp2.Children[1] as TextBlock;
                            if (txt != null)
                            {
                                txt.Text = name;
                            }
                            sp2.Visibility = Visibility.Visible;
                        }
                        // The cached XTag object itself is renamed, and that object is what gets
                        // posted.
                        xTag.tagName = name;
                        // 更新xTag
                        try
                        {
                            string editUri = "schoolApp/cms/xTags/edit";
                            var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(editUri, xTag)).Result;
                            // Code 1 is the success value that the endpoints' responses are
                            // checked against throughout the class.
                            if (response.Code == 1)
                            {
                                // The tag list is reloaded through the dispatcher queue rather
                                // than inside this handler.
                                this.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    LoadData(false, true);
                                }));
                                MessageBox.Show("修改成功");
                            }
                            else
                            {
                                MessageBox.Show("修改失败");
                                textBox.Text = resource_name;

                                var txt = sp2.Children[1] as TextBlock;
                                if (txt != null)
                                {
                                    txt.Text = resource_name;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            GlobalAll.HandleException(ex);
                            this.Close();
                            return;
                        }
                    }
                }
            }
            else
            {
                var item1 = sender as TreeViewItem;
                var xTag = item1.Tag as XTag;
                var item2 = item1.Header as StackPanel;
                var sp1 = Common.GetChildObject<StackPanel>(item2, "sp1");
                if (sp1 == null || sp1.Visibility == Visibility.Collapsed)
                {
                    return;
                }
                // Index 1 of sp1 is the edit TextBox; index 0 is the icon.
                var txtbox = sp1.Children[1] as TextBox;
                var name = txtbox.Text;
                if (string.IsNullOrEmpty(name))
                {
                    MessageBox.Show("标题不能为空");
                    txtbox.SelectAll();
                    return;
                }
                if (tagNameDic != null && tagNameDic.Count > 0)
                {
                    if (tagNameDic.ContainsKey((long)xTag.parentId))
                    {
                        var list3 = tagNameDic[(long)xTag.parentId];
                        if (list3.Contains(name))
                        {
                            MessageBox.Show("标题不能重复");
                            txtbox.SelectAll();
                            return;
                        }
                    }
                }
                sp1.Visibility = Visibility.Collapsed;
                var sp2 = item2.Children[1] as StackPanel;
                if (sp2 != null)
                {
                    var txt = sp2.Children[1] as TextBlock;
                    if (txt != null)
                    {
                        txt.Text = name;
                    }
                    sp2.Visibility = Visibility.Visible;
                }
                xTag.tagName = name;
                // The new folder is owned by the current user. long.Parse needs
                // GlobalAll.user.userId to be numeric text.
                xTag.userId = long.Parse(GlobalAll.user.userId);
                try
                {
                    string editUri = "schoolApp/cms/xTags/add";
                    var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<XTag>>(editUri, xTag)).Result;
                    if (response.Code == 1)
                    {
                        // The item's Tag becomes the tag returned by the server, so later rename,
                        // copy or delete calls use the server-assigned tagId.
                        item1.Tag = response.Data;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                LoadData(false, true);
                            }));
                            MessageBox.Show("新增成功");
                            var newItem = sender as TreeViewItem;
                            // The parent item's badge goes up by one for the new folder.
                            var parentItem = newItem.Parent as TreeViewItem;
                            var parentTag = parentItem.Tag as XTag;
                            UpdateItem(parentItem, parentTag);
                        }));
                    }
                    else
                    {
                        MessageBox.Show("新增失败");
                    }
                }
                catch (Exception ex)
                {
                    GlobalAll.HandleException(ex);
                    this.Close();
                    return;
                }
            }
            // Reached only when no branch above returned early.
            myTextBox = null; // 取消文本框引用
        }

        /// <summary>
        /// 更新类型名数
        /// </summary>
        /// <param name="parent">父元素</param>
        private void UpdateItem(TreeViewItem parent, XTag xTag, bool increment = true)
        {
            // Changes a "(n)" badge by one instead of recounting; increment false subtracts. The
            // personal root (tagId 9730) keeps its badge in personal2, and every other item keeps
            // it in the count blocks of both header rows.
            if (xTag.tagId == 9730) // 我的云盘
            {
                int length = personal2.Text.Length;
                // The parentheses are stripped: "(12)" has length 4, Substring(1) gives "12)", and
                // its first 2 characters give "12".
                var countText = personal2.Text.Substring(1).Substring(0, length - 2); // 获取数目
                int count = Convert.ToInt32(countText);
                if (increment)
                {
                    count += 1;
                }
                else
                {
                    count -= 1;
                }
                personal2.Text = "(" + count.ToString() + ")";
            }
            else
            {
                var header2 = parent.Header as StackPanel;
                var sp1 = Common.GetChildObject<StackPanel>(header2, "sp1");
                // Index 2 of sp1 is the count block built by CreateTreeItem.
                var txt = sp1.Children[2] as TextBlock; // 获取数目控件
                int length = txt.Text.Length;
                var countText = txt.Text.Substring(1).Substring(0, length - 2); // 获取数目
                int count = Convert.ToInt32(countText);
                if (increment)
                {
                    count += 1;
                }
                else
                {
                    count -= 1;
                }
                txt.Text = "(" + count.ToString() + ")";
                var sp2 = Common.GetChildObject<StackPanel>(header2, "sp2");
                var txt2 = sp2.Children[2] as TextBlock; // 获取数目控件
                // The display row's count is kept equal to the edit row's.
                txt2.Text = txt.Text;
            }
        }

        #region 右侧明细
        /// <summary>
        /// 数据列表单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dg1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tracks the selected grid row. It clears the previous row's context menu and hides
            // its open button, then finds the new row's open button, title TextBox and title
            // TextBlock in the template. The row gets ContextMenu1 for personal files (category
            // 1000) and ContextMenu3 otherwise. dg1_PreviewMouseRightButtonDown also calls this
            // method directly, with null arguments.
            if (rowContainer != null)
            {
                rowContainer.ContextMenu = null;
            }
            selectedResource = dg1.SelectedItem as Resource;
            // With no selection, for instance after the grid's items are replaced, nothing else
            // changes.
            if (selectedResource == null) return;
            if (btn != null) // 防止btn为空
            {
                btn.Visibility = Visibility.Collapsed;
            }
            rowContainer = dg1.ItemContainerGenerator.ContainerFromIndex(dg1.SelectedIndex) as DataGridRow;
            // The first column's cell content is the template root that FindName searches for the
            // named elements.
            FrameworkElement cellContent = dg1.Columns[0].GetCellContent(dg1.Items[dg1.SelectedIndex]); // 获取选中的列
            DataGridTemplateColumn column = dg1.Columns[0] as DataGridTemplateColumn;
            btn = column.CellTemplate.FindName("open", cellContent) as Button; // 获取模板元素
            btn.Visibility = Visibility.Visible;
            textBox = column.CellTemplate.FindName("title", cellContent) as TextBox; // 获取模板元素
            myBlock = column.CellTemplate.FindName("title2", cellContent) as TextBlock; // 获取模板元素

            if (selectedResource.categoryId.ToString().Equals("1000")) // 右键菜单
            {
                rowContainer.ContextMenu = Resources["ContextMenu1"] as ContextMenu;
            }
            else
            {
                var menu = Resources["ContextMenu3"] as ContextMenu;
                rowContainer.ContextMenu = menu;
            }
        }
        /// <summary>
        /// 打开文件，打开视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void open_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.bi.Topmost = true;
            // A folder row opens the matching child in the tree; selecting that child raises
            // Item_Selected, which expands it and fills the grid. When the current tree item has
            // no children, it is just expanded.
            if ("folder".Equals(selectedResource.resourceType))
            {
                // 展开目录
                if (selectedItem.Items.Count == 0)
                {
                    selectedItem.IsExpanded = true;
                }
                else
                {
                    foreach (var item in selectedItem.Items)
                    {
                        var temp = item as TreeViewItem;
                        var tag = temp.Tag as XTag;
                        if (tag != null)
                        {
                            if (tag.tagId == selectedResource.tagId)
                            {
                                temp.IsSelected = true;
                                break;
                            }
                        }
                        else
                        {
                            var category = temp.Tag as Category;
                            if (category != null)
                            {
                                if (category.categoryId == selectedResource.categoryId)
                                {
                                    temp.IsSelected = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                string url = selectedResource.fileUrl;
                string path = AppDomain.CurrentDomain.BaseDirectory + "Data\\" + selectedResource.fileName;
                // Downloaded files are kept by fileName under Data in the base directory. An
                // existing non-empty copy is opened through its shell association without
                // downloading it again.
                if (File.Exists(path))
                {
                    long length = new FileInfo(path).Length;
                    if (length > 0)
                        Process.Start(path);
                    else
                    {
                        MessageBox.Show("资源加载失败");
                    }
                }
                else
                {
                    // The loading dialog runs on its own STA thread with its own dispatcher. Here
                    // a 300 ms pause is the only wait for it to register in App.Dic, whereas
                    // upload_Click and download_Click wait on a ManualResetEventSlim.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        Loading loading = new Loading();
                        App.Dic["loading"] = loading;
                        loading.ShowDialog();
                    }));
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Priority = ThreadPriority.Highest;
                    thread.Start();
                    Thread.Sleep(300);
                    // The extension is the text after the last dot of fileUrl, mapped by
                    // choseType, which matches lower-case extensions only.
                    string fileType = choseType(selectedResource.fileUrl.Substring(selectedResource.fileUrl.LastIndexOf(".") + 1));
                    if ("video".Equals(fileType))
                    {
                        // Size holds text such as "85.00 M"; dropping the last two characters
                        // leaves the megabyte figure. A video under 100.1 MB is downloaded and
                        // opened like any other file, while a "250.00 M" video is streamed from
                        // its URL in a VideoWindow.
                        double size = double.Parse(selectedResource.Size.Substring(0, selectedResource.Size.Length - 2));
                        if (100.1 > size)
                        {
                            OpenFileMethod(url, path);
                        }
                        else
                        {
                            VideoWindow videoWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is VideoWindow) as VideoWindow;
                            // One provider is created on demand and shared by every VideoWindow
                            // opened from here.
                            if (sourceProvider == null)
                            {
                                this.CreateMedia();
                            }
                            // Any open VideoWindow is closed, so that only one player shows at a
                            // time.
                            if (videoWindow != null)
                            {
                                videoWindow.Close();
                            }
                            videoWindow = new VideoWindow(sourceProvider);
                            videoWindow.OpenPlayer(url);
                            videoWindow.Show();
                            videoWindow.Focus();
                        }
                    }
                    else
                    {
                        OpenFileMethod(url, path);
                    }
                }
            }
        }
        /// <summary>
        /// 下载资源
        /// </summary>
        /// <param name="downFileUrl">资源路径</param>
        /// <param name="savePath">保存路径</param>
        public static void OpenFileMethod(string downFileUrl, string savePath, bool is_open = true)
        {
            // Downloads downFileUrl to savePath asynchronously and returns at once. The completion
            // handler disposes the client and closes the loading dialog registered under "loading"
            // in App.Dic. It then deletes the file and reports failure on error; otherwise it
            // either opens the file with its default program (is_open) or reports success. A
            // WebException raised while the download starts also closes the dialog.
            try
            {
                WebClient downFileClient = new WebClient();
                downFileClient.Credentials = CredentialCache.DefaultCredentials;
                downFileClient.DownloadFileCompleted += new AsyncCompletedEventHandler((s, e1) =>
                {
                    // The client is disposed here because the method has already returned by the
                    // time the download completes.
                    downFileClient.Dispose();
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            // The dialog belongs to its own thread, so it has to be closed through
                            // its own dispatcher.
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    try
                    {
                        if (e1.Error != null)
                        {
                            // A failed download leaves no partial file behind.
                            File.Delete(savePath);
                            MessageBox.Show("下载失败");
                        }
                        else if (is_open)
                        {
                            ProcessStartInfo processStartInfo = new ProcessStartInfo(savePath);
                            Process process = new Process();
                            process.StartInfo = processStartInfo;
                            process.Start();
                        }
                        else
                        {
                            MessageBox.Show("下载成功");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("下载失败");
                    }
                });
                // The target folder, such as Data for open_Click, is created if it is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                downFileClient.DownloadFileAsync(new Uri(downFileUrl), savePath);
            }
            catch (WebException ex)
            {
                // Only WebException is caught here; other exceptions reach the caller.
                if (App.Dic.ContainsKey("loading"))
                {
                    var loading = App.Dic["loading"] as Loading;
                    if (loading != null)
                    {
                        loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                        App.Dic.Remove("loading");
                    }
                }
                GlobalAll.HandleException(ex);
                MessageBox.Show("下载失败");
            }
        }
        /// <summary>
        /// 资源列表双击方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dg1_MouseDoubleClick(object sender, MouseButtonEventArgs e) // 双击
        {
            var grid = sender as DataGrid;
            // The hit-tested element is walked up the visual tree to a DataGridRow, so
            // double-clicks on headers or empty space are ignored.
            var dependencyObject = grid.InputHitTest(e.GetPosition(grid)) as DependencyObject;
            while (dependencyObject != null)
            {
                if (dependencyObject is DataGridRow) break;
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            if (dependencyObject == null)
            {
                return;
            }
            selectedResource = dg1.SelectedItem as Resource;
            if (selectedResource != null)
            {
                // open_Click reads only selectedResource, so the null arguments are not used.
                open_Click(null, null);
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// 刷新事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void refresh_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the grid from the cache. With a row selected, ShowRes gets a tag with only
            // tagId set: no folder rows are listed, and since categoryId is null, no user filter
            // applies. Otherwise the tree item's own tag is shown, also without folder rows
            // because no list is passed.
            if (selectedResource != null && selectedResource.tagId != null)
            {
                var tagId = selectedResource.tagId.Value;
                XTag xTag = new XTag() { tagId = tagId };
                ShowRes(xTag);
            }
            else
            {
                var xTag = selectedItem.Tag as XTag;
                ShowRes(xTag);
            }
        }

        /// <summary>
        /// 上传资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void upload_Click(object sender, RoutedEventArgs e)
        {
            // Uploads one chosen file and records it as a resource. The file goes to the upload
            // endpoint, the returned attachment becomes a Resource posted to resource/add, and on
            // success the tree badge and the grid are refreshed. A Loading dialog on its own
            // thread covers the whole call.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "选择文件";
            ofd.Filter = "所有文件|*.*";
            ofd.FileName = string.Empty;
            ofd.FilterIndex = 1;
            ofd.Multiselect = false;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == false)
            {
                return;
            }
            try
            {
                // With no row selected, the file goes into the selected tree folder. Folders in
                // the personal category (1000) pass; elsewhere the user needs a GlobalAll.teacher
                // entry whose schoolId is "1000010", or the method returns without a message.
                if (selectedResource == null)
                {
                    var xTag = selectedItem.Tag as XTag;
                    if (xTag == null)
                    {
                        return;
                    }
                    if (!xTag.categoryId.ToString().Equals("1000"))
                    {
                        var schoolTeacher = GlobalAll.teacher.Find(c => c.schoolId.ToString().Equals("1000010"));
                        if (schoolTeacher == null)
                            return;
                    }
                    // A stub carrying only the target ids. With a row selected, the file instead
                    // takes that row's category and tag, so for a folder row it lands in that
                    // folder.
                    selectedResource = new Resource()
                    {
                        categoryId = xTag.categoryId,
                        tagId = xTag.tagId,
                    };
                }
                string fileName = ofd.FileName;
                if (string.IsNullOrEmpty(fileName)) return;
                // This thread waits until the dialog is stored, so an upload that ends at once
                // still finds it to close.
                ManualResetEventSlim stored = new ManualResetEventSlim();
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    Loading loading = new Loading();
                    loading.label.Content = "上传中";
                    App.Dic["loading"] = loading;
                    stored.Set();
                    loading.ShowDialog();
                }));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                stored.Wait();
                FileInfo fileInfo = new FileInfo(fileName);
                long length = fileInfo.Length;
                string uploadUri = "schoolApp/v1/api-public/upload";
                // The last argument is the extension including its dot; "notes.pdf" gives ".pdf".
                var response = Task.Run(async () => await HttpRequest.UploadFile<ResponseModel<Attachment>>(uploadUri, fileName, fileName.Substring(fileName.LastIndexOf(".")))).Result;
                // A null response and a null attachment both close the dialog and report failure.
                if (response == null)
                {
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    MessageBox.Show("上传失败");
                    return;
                }
                var attachment = response.Data;
                if (attachment == null)
                {
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    MessageBox.Show("上传失败");
                    return;
                }
                // The resource id is the date as yyyyMMdd, then a "0", then the milliseconds since
                // 1970 on the local clock.
                TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0); // 计时器开始
                string t = "0" + Convert.ToInt64(ts.TotalMilliseconds).ToString(); // 毫秒
                Resource resource = new Resource()
                {
                    id = DateTime.Now.ToString("yyyyMMdd") + t,
                    title = attachment.fileName,
                    fileName = attachment.fileName,
                    attachmentId = attachment.id + "",
                    savePath = attachment.filePath,
                    resourceType = choseType(fileName.Substring(fileName.LastIndexOf(".") + 1).ToLower()),
                    size2 = length + "" ?? "",
                    downloadType = "nolimt",
                    categoryId = selectedResource.categoryId,
                    tagId = selectedResource.tagId,
                    userName = GlobalAll.user.userName,
                    userId = GlobalAll.user.userId,
                    status = 0,
                    fileUrl = attachment.fileUrl,
                    fileId = attachment.fileId,
                    createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                string addFileUri = "schoolApp/cms/resource/add";
                var response2 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(addFileUri, resource)).Result;
                if (response2.Code == 1)
                {
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    // LoadData is queued before treeView_Expanded queues its own work at the same
                    // priority, so the grid is rebuilt from the reloaded resource list.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadData(false, false, true);
                    }));
                    MessageBox.Show("上传成功");
                    if (selectedItem != null)
                    {
                        var xTag = selectedItem.Tag as XTag;
                        // The target folder's badge goes up by one.
                        UpdateItem(selectedItem, xTag);
                        treeView_Expanded(selectedItem, null);
                    }
                }
                else
                {
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    MessageBox.Show("上传失败");
                }
            }
            catch (Exception ex)
            {
                GlobalAll.HandleException(ex);
                // Any error closes the window.
                this.Close();
            }
        }
        /// <summary>
        /// 统一实体类型
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        string choseType(string extension)
        {
            // Maps a file extension to the type keyword stored in resourceType and understood by
            // Resource.Type. Matching is exact and case-sensitive: "doc" gives "word" but "DOC"
            // gives "other". Extensions not listed, such as "ppt" or "xls", also give "other".
            string type = "other";
            switch (extension)
            {
                case "doc":
                    type = "word";
                    break;
                case "docx":
                    type = "word";
                    break;
                case "pdf":
                    type = "pdf";
                    break;
                case "pptx":
                    type = "ppt";
                    break;
                case "xlsx":
                    type = "excel";
                    break;
                case "mp4":
                    type = "video";
                    break;
                case "flv":
                    type = "video";
                    break;
                case "rmvb":
                    type = "video";
                    break;
                case "mpeg":
                    type = "video";
                    break;
                case "wmv":
                    type = "video";
                    break;
                case "mkv":
                    type = "video";
                    break;
                case "mov":
                    type = "video";
                    break;
                case "png":
                    type = "image";
                    break;
                case "jpg":
                    type = "image";
                    break;
                case "jpeg":
                    type = "image";
                    break;
                case "gif":
                    type = "image";
                    break;
                case "txt":
                    type = "txt";
                    break;
                default:
                    break;
            }
            return type;
        }
        /// <summary>
        /// Posts a file as multipart form data to url, resolved against the ApiUri app setting. The
        /// file's bytes go in a part named "file" with filePath as the file name, and postData goes
        /// in a JSON part named "fileType". Returns the response body on success, and an empty
        /// string on a non-success status or any exception.
        /// </summary>
        public static string UploadFile(string url, string filePath, string postData)
        {
            string result = string.Empty;
            try
            {
                // The HttpClient and the form content are disposed when the request finishes.
                using (HttpClient httpClient = new HttpClient())
                {
                    // 创建MultipartFormDataContent对象
                    using (MultipartFormDataContent formData = new MultipartFormDataContent())
                    {
                        string apiUri = ConfigurationManager.AppSettings["ApiUri"];
                        // url is resolved against this base address.
                        httpClient.BaseAddress = new Uri(apiUri);
                        // 添加文件到MultipartFormDataContent
                        ByteArrayContent fileContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                        fileContent.Headers.Add("Content-Type", "multipart/form-data");

                        formData.Add(fileContent, "file", filePath);
                        // 添加其他POST数据到MultipartFormDataContent
                        StringContent jsonContent = new StringContent(postData, Encoding.UTF8, "application/json");
                        formData.Add(jsonContent, "fileType");

                        // 发送请求
                        HttpResponseMessage response = httpClient.PostAsync(url, formData).Result;

                        // 处理响应
                        if (response.IsSuccessStatusCode)
                        {
                            // 读取响应内容
                            result = response.Content.ReadAsStringAsync().Result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // An empty string tells the caller the upload failed.
            return result;
        }
        /// <summary>
        /// 删除资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the selected file in four steps: the stored file by savePath, the local copy
            // under Data named by title, the attachment record when there is one, and the resource
            // record. Only the last result decides success. Afterwards the cache entry is removed,
            // the folder's badge drops by one and the folder is re-expanded.
            try
            {
                string deleteFile = "schoolApp/files";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("filePath", selectedResource.savePath);
                var response = Task.Run(async () => await HttpRequest.TryDeleteAsync<Object>(deleteFile, dic)).Result;
                var localPath = AppDomain.CurrentDomain.BaseDirectory + "Data\\" + selectedResource.title;
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }
                if (selectedResource.attachmentId != null)
                {
                    deleteFile = "schoolApp/v1/api-public/delAttachment?id=" + selectedResource.attachmentId;
                    // This request is started without waiting for its result.
                    Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(deleteFile, null));
                }
                deleteFile = "schoolApp/cms/resource/remove?ids=" + selectedResource.id;
                var response1 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(deleteFile, null)).Result;
                if (response1 == null || response1.Code != 1)
                {
                    MessageBox.Show("删除失败");
                    return;
                }
                // The cache is edited directly rather than reloaded, so the re-expanded folder no
                // longer lists the file.
                var res3 = resourcesList.Find(c => c.id.Equals(selectedResource.id));
                if (res3 != null)
                {
                    resourcesList.Remove(res3);
                }
                MessageBox.Show("删除成功");
                if (selectedItem != null)
                {
                    var xTag = selectedItem.Tag as XTag;
                    UpdateItem(selectedItem, xTag, false);
                    treeView_Expanded(selectedItem, null);
                }
            }
            catch (Exception ex)
            {
                GlobalAll.HandleException(ex);
                MessageBox.Show("删除失败");
            }
        }
        /// <summary>
        /// 下载资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void download_Click(object sender, RoutedEventArgs e)
        {
            // Asks where to save the selected file and downloads it there without opening it. The
            // filter comes from the extension: "report.docx" gives "*.docx" and the filter
            // "(*.docx)|*.docx".
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            string fileExt = "*"+selectedResource.fileName.Substring(selectedResource.fileName.LastIndexOf("."));
            dialog.Filter = "("+ fileExt + ")"+"|"+ fileExt;  // Set filter
            dialog.FileName = selectedResource.title;  // Preset filename
            dialog.AddExtension = true; // 保存文件时自动添加文件名的扩展名
            dialog.RestoreDirectory = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string savePath = dialog.FileName;

                // The dialog thread signals once it has stored the dialog, so OpenFileMethod's
                // completion handler can find and close it.
                ManualResetEventSlim stored = new ManualResetEventSlim();
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    Loading loading = new Loading();
                    loading.label.Content = "下载中";
                    App.Dic["loading"] = loading;
                    stored.Set();
                    loading.ShowDialog();
                }));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                stored.Wait();
                // With is_open false, the completion handler reports success instead of opening
                // the file.
                OpenFileMethod(selectedResource.fileUrl, savePath, false);
            }
        }

        /// <summary>
        /// 重命名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rename_Click(object sender, RoutedEventArgs e)
        {
            // Starts an inline rename in the grid. The current title is kept in resource_name,
            // which title_LostFocus uses both as the original name and as the sign that a rename
            // is pending. Only the part before the last dot is selected; "notes.v2.pdf" selects
            // "notes.v2".
            if (textBox != null)
            {
                resource_name = textBox.Text;
                if (!string.IsNullOrEmpty(resource_name))
                {
                    int last = resource_name.LastIndexOf(".");
                    if (last < 0)
                    {
                        textBox.Select(0, resource_name.Length);
                    }
                    else
                    {
                        textBox.Select(0, last);
                    }
                }
                // The editable box replaces the read-only title in the selected row.
                textBox.Visibility = Visibility.Visible;
                myBlock.Visibility = Visibility.Collapsed;
                textBox.Focus();
            }
        }

        /// <summary>
        /// Commits a grid rename when the title box loses focus. An empty name only shows a
        /// message, and a name equal to another title in the grid is refused. Otherwise the edit is
        /// posted, the cached resource is renamed, and the folder is re-expanded so the grid shows
        /// the cached title.
        /// </summary>
        private void title_LostFocus(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(resource_name))
            {
                return;
            }
            if (textBox != null && selectedResource != null)
            {
                string name = textBox.Text;
                if (string.IsNullOrEmpty(name))
                {
                    MessageBox.Show("标题不能为空");
                }
                else if (!name.Equals(resource_name))
                {
                    //更新选中的
                    var collection = dg1.ItemsSource as ObservableCollection<Resource>;
                    if (collection != null && collection.Count > 0)
                    {
                        // Titles are checked against every row in the grid, folder rows included.
                        var sameTitle = collection.ToList().Find(c => c.title.Equals(name));
                        if (sameTitle != null)
                        {
                            MessageBox.Show("标题不能重复");
                            return;
                        }
                    }
                    string uri = "schoolApp/cms/resource/edit";
                    // The edit request is started without awaiting it.
                    HttpRequest.TryPostAsync<ResponseModel<Object>>(uri, new { title = name, id = selectedResource.id });
                    var res = resourcesList.Find(c => c.id.Equals(selectedResource.id));
                    if (res != null)
                    {
                        res.title = name;
                    }
                    // 结构树中也要修改
                    treeView_Expanded(selectedItem, null);
                    // The read-only title comes back only on this branch; an empty or duplicate
                    // name leaves the box open.
                    textBox.Visibility = Visibility.Collapsed;
                    myBlock.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void add_Click(object sender, RoutedEventArgs e)
        {
            // Adds an unsaved "新建文件夹" folder in edit mode under the item held in expanded.
            // Item_LostFocus saves it when its name box loses focus.
            if (expanded != null)
            {
                is_rename = false;
                var xTag2 = expanded.Tag as XTag;
                XTag xTag = new XTag();
                xTag.tagName = "新建文件夹";
                xTag.parentId = xTag2.tagId;
                xTag.tagType = "other";
                xTag.categoryId = xTag2.categoryId;
                xTag.userId = long.Parse(GlobalAll.user.userId);
                // sort follows the last child: a last child with sort 4 gives 5, a last child
                // without a sort gives the child count plus one, and no children give 1.
                if (expanded.Items == null || expanded.Items.Count < 1)
                {
                    xTag.sort = 1;
                }
                else
                {
                    var item = expanded.Items[expanded.Items.Count - 1] as TreeViewItem;
                    var tag = item.Tag as XTag;
                    xTag.sort = tag.sort != null ? tag.sort + 1 : expanded.Items.Count + 1;
                }
                expanded.IsExpanded = true;
                TreeViewItem treeView = CreateTreeItem(xTag, 0, true);
                expanded.Items.Add(treeView);
                // myTextBox now holds the new item's edit box, set inside CreateTreeItem.
                if (myTextBox != null)
                {
                    myTextBox.Focus();
                    myTextBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// 右键菜单生成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right-click stores the clicked item in selectedItem, which makes it the target of
            // later menu commands. Only tags in the personal category get a menu: the root (9730)
            // gets ContextMenu4 and its folders get ContextMenu2.
            selectedItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem; // 获取右键单击的项
            if (selectedItem != null)
            {
                var xTag = selectedItem.Tag as XTag;
                if (xTag == null)
                {
                    return;
                }

                if (xTag.categoryId.ToString().Equals("1000"))
                {
                    if (xTag.tagId == 9730) // 我的云盘
                    {
                        var menu2 = Resources["ContextMenu4"] as ContextMenu;
                        selectedItem.ContextMenu = menu2;
                    }
                    else
                    {
                        var menu = Resources["ContextMenu2"] as ContextMenu;
                        selectedItem.ContextMenu = menu;
                    }
                    selectedItem.Focus();
                }
                // This tunnelling Preview event reaches the outer items first, so marking it
                // handled keeps the inner items' own handlers from running again.
                e.Handled = true; // 阻止事件继续传播
            }
        }
        /// <summary>
        /// 上溯查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Matches the exact runtime type, not subclasses, and returns null when no ancestor
            // matches.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
        }
        /// <summary>
        /// 复制文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void copy2_Click(object sender, RoutedEventArgs e)
        {
            // Marks the right-clicked folder as the copy source and shows item 8 of ContextMenu1;
            // Paste hides that item again when it completes.
            is_copy = true;
            is_cut = false;
            selectedContent = "文件夹";
            copiedItem = selectedItem;
            var menu = Resources["ContextMenu1"] as ContextMenu;
            MenuItem menuItem = menu.Items[8] as MenuItem;
            menuItem.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 复制，带目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void paste_Click(object sender, RoutedEventArgs e)
        {
            // Pastes into expanded, the last expanded or clicked item; paste2_Click pastes into
            // selectedItem instead.
            if (is_copy)
            {
                Paste(expanded);
            }
        }
        /// <summary>
        /// 剪贴
        /// </summary>
        /// <param name="item">要剪贴的类型</param>
        private void Paste(TreeViewItem item)
        {
            // Pastes what copy or cut marked into item. A folder copy duplicates the folder tree
            // on the server through CopyMethod, and a folder cut reparents the tag. A file copy
            // adds a new resource record pointing at the same stored file, and a file cut edits
            // the record's tag. Pasting onto the source itself, pasting a folder into its current
            // parent, or reusing a name already present in the target is refused.
            if (item.Tag.Equals(copiedItem.Tag))
            {
                MessageBox.Show("不能复制到相同位置");
                return;
            }
            var tag = item.Tag as XTag;
            var tag2 = copiedItem.Tag as XTag;
            // A folder whose parentId already equals the target's tagId is already in that folder.
            if ("文件夹".Equals(selectedContent) && tag.tagId.Equals(tag2.parentId))
            {
                MessageBox.Show("不能复制到同一目录下");
                return;
            }
            if ("文件夹".Equals(selectedContent))
            {
                // 目录需要不重复
                var list = tagList.FindAll(c => c.parentId.ToString().Equals(tag.tagId.ToString()) && c.categoryId == tag.categoryId);
                var sameName = list.Find(c => c.tagName.Equals(tag2.tagName));
                if (sameName != null)
                {
                    MessageBox.Show("文件夹名不能重复");
                    return;
                }
                if (is_cut)
                {
                    ManualResetEventSlim stored = new ManualResetEventSlim();
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        Loading loading = new Loading();
                        loading.label.Content = "剪切中";
                        App.Dic["loading"] = loading;
                        stored.Set();
                        loading.ShowDialog();
                    }));
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    stored.Wait();
                    // The move takes selectedItem's tag as the new parent, and the cached source
                    // tag is changed in place before the request.
                    var tag3 = selectedItem.Tag as XTag;
                    var tag4 = copiedItem.Tag as XTag;
                    tag4.categoryId = tag3.categoryId;
                    tag4.parentId = tag3.tagId;
                    // 更新xTag
                    string editUri = "schoolApp/cms/xTags/edit";
                    var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(editUri, tag4)).Result;
                    if (App.Dic.ContainsKey("loading"))
                    {
                        Loading loading1 = App.Dic["loading"] as Loading;
                        if (loading1 != null)
                        {
                            loading1.Dispatcher.Invoke(new Action(() => loading1.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    if (response.Code == 1)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                LoadData(false, true);
                            }));
                        }));
                        MessageBox.Show("剪切成功");
                        var parent = selectedItem.Parent as TreeViewItem;
                        var parent2 = copiedItem.Parent as TreeViewItem;
                        // The parents of both the target and the source are re-expanded; then the
                        // target's badge goes up by one and the source parent's badge goes down by
                        // one.
                        treeView_Expanded(parent, null);
                        treeView_Expanded(parent2, null);
                        UpdateItem(selectedItem, tag3);
                        UpdateItem(copiedItem.Parent as TreeViewItem, (copiedItem.Parent as TreeViewItem).Tag as XTag, false);
                    }
                    else
                    {
                        MessageBox.Show("剪切失败");
                    }
                }
                else
                {
                    ManualResetEventSlim stored = new ManualResetEventSlim();
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        Loading loading = new Loading();
                        loading.label.Content = "复制中";
                        App.Dic["loading"] = loading;
                        stored.Set();
                        loading.ShowDialog();
                    }));
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    stored.Wait();
                    // CopyMethod makes the server calls for the whole subtree before the dialog is
                    // closed.
                    CopyMethod(tag2, tag);
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    // The message shown depends on selectedItem having a parent item; CopyMethod
                    // returns no result.
                    var treeView = selectedItem.Parent as TreeViewItem;
                    if (treeView != null)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            LoadData(false, true, true);
                        }));
                        MessageBox.Show("复制成功");
                        treeView_Expanded(selectedItem, null);
                        UpdateItem(item, item.Tag as XTag);
                    }
                    else
                    {
                        MessageBox.Show("复制失败");
                    }
                }
            }
            else if ("文件".Equals(selectedContent))
            {
                // The target's resources are fetched from the server to check for a duplicate
                // title.
                var url = "schoolApp/cms/resource/list";
                var resource = new Resource();
                resource.tagId = tag.tagId;
                var response1 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<Resource>>>(url, resource)).Result;
                if (response1.Data != null && response1.Data.Count > 0)
                {
                    var sameTitle = response1.Data.Find(c => c.title.Equals(copiedResource.title));
                    if (sameTitle != null)
                    {
                        MessageBox.Show("文件名不能重复");
                        return;
                    }
                }
                if (is_cut)
                {
                    // A cut moves the existing record by editing its tag and category.
                    copiedResource.tagId = tag.tagId;
                    copiedResource.categoryId = tag.categoryId;
                    string uri = "schoolApp/cms/resource/edit";
                    var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(uri, copiedResource)).Result;
                    if (response.Code == 1)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LoadData(false, false, true);
                        }));
                        MessageBox.Show("剪切成功");
                        refresh_Click(null, null);
                        UpdateItem(item, tag);
                        // copiedItem is the folder that held the file, so its badge drops by one.
                        UpdateItem(copiedItem, copiedItem.Tag as XTag, false);
                    }
                    else
                    {
                        MessageBox.Show("剪切失败");
                    }
                }
                else
                {
                    copiedResource.tagId = tag.tagId;
                    copiedResource.categoryId = tag.categoryId;
                    // A copy gets a new id from the same date-plus-milliseconds scheme; the stored
                    // file and attachment are shared with the source.
                    TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0); // 计时器开始
                    string t = "0" + Convert.ToInt64(ts.TotalMilliseconds).ToString(); // 毫秒
                    copiedResource.id = DateTime.Now.ToString("yyyyMMdd") + t; // 重新生成id

                    string uri = "schoolApp/cms/resource/add";
                    var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(uri, copiedResource)).Result;
                    if (response.Code == 1)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LoadData(false, false, true);
                        }));
                        MessageBox.Show("复制成功");
                        refresh_Click(null, null);
                        UpdateItem(item, item.Tag as XTag);
                    }
                    else
                    {
                        MessageBox.Show("复制失败");
                    }
                }
            }
            // Reached only when no check above returned, so a refused paste leaves the clipboard
            // set for another attempt.
            is_copy = false;
            var menu = Resources["ContextMenu1"] as ContextMenu;
            MenuItem menuItem = menu.Items[8] as MenuItem;
            menuItem.Visibility = Visibility.Collapsed; // 重置菜单
            return;
        }
        /// <summary>
        /// 拷贝的方法
        /// </summary>
        private void CopyMethod(XTag source, XTag target)
        {
            // Recreates source under target. It adds a new tag with the source's fields under
            // target.tagId, then adds copies of the source's resources under the tag the server
            // returns, then repeats this for every child tag found in the cached tagList. A folder
            // three levels deep therefore causes three levels of calls.
            try
            {
                // tagId is left unset so the server assigns one; response.Data below is that new
                // tag.
                var tag = new XTag() { tagName = source.tagName, tagType = source.tagType, sourceId = source.sourceId, memo = source.memo, sort = source.sort, status = source.status, userId = source.userId, userName = source.userName, categoryId = target.categoryId, parentId = target.tagId };
                string uri = "schoolApp/cms/xTags/add";
                var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<XTag>>(uri, tag)).Result;
                string url = "schoolApp/cms/resource/list";
                var resource = new Resource();
                resource.tagId = source.tagId;
                resource.status = 0;
                // The source's resources are read from the server, not from the cache.
                var response1 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<Resource>>>(url, resource)).Result;
                List<Resource> resources = new List<Resource>();
                if (response1.Data != null && response1.Data.Count > 0)
                {
                    foreach (var item2 in response1.Data)
                    {
                        TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0); // 计时器开始
                        // The index in front of the milliseconds keeps apart the ids of resources
                        // made in the same millisecond: at millisecond count M, items 0 and 1 get
                        // "0M" and "1M" after the date.
                        string t = (response1.Data.IndexOf(item2)) + "" + Convert.ToInt64(ts.TotalMilliseconds); // 毫秒
                        resource = new Resource()
                        {
                            id = DateTime.Now.ToString("yyyyMMdd") + t,
                            attachmentId = item2.attachmentId,
                            categoryId = tag.categoryId,
                            categoryName = item2.categoryName,
                            title = item2.title,
                            fileName = item2.fileName,
                            createTime = item2.createTime,
                            savePath = item2.savePath,
                            tagId = response.Data.tagId,
                            fileId = item2.fileId,
                            fileUrl = item2.fileUrl,
                            userId = item2.userId,
                            userName = item2.userName,
                            resourceType = choseType(item2.fileName.Substring(item2.fileName.LastIndexOf(".") + 1).ToLower()),
                            size2 = item2.size2,
                            status = 0
                        };
                        resources.Add(resource);
                    }
                }

                url = "schoolApp/cms/resource/batchAdd";
                // The batch add is started without awaiting it, and an empty list is sent as well.
                Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(url, resources));

                foreach (var item2 in tagList.FindAll(c => c.parentId == source.tagId && c.categoryId == source.categoryId))
                {
                    // Each child tag is copied under the tag just created.
                    CopyMethod(item2, response.Data);
                }
            }
            catch (Exception ex)
            {
                GlobalAll.HandleException(ex);
                // Any error closes the window.
                this.Close();
            }
        }
        /// <summary>
        /// 拷贝
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void paste2_Click(object sender, RoutedEventArgs e)
        {
            if (is_copy)
            {
                Paste(selectedItem);
            }
        }
        /// <summary>
        /// 剪贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cut2_Click(object sender, RoutedEventArgs e)
        {
            // copy2_Click resets is_cut to false, so the flag has to be set after that call.
            copy2_Click(null, null);
            is_cut = true;
        }
        /// <summary>
        /// 重命名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rename2_Click(object sender, RoutedEventArgs e)
        {
            // Puts the right-clicked tree item into edit mode. textBox now points at the item's
            // "edit" box instead of a grid row's box, and resource_name together with is_rename
            // tell Item_LostFocus to post a rename.
            var header1 = selectedItem.Header as StackPanel;
            var sp1 = Common.GetChildObject<StackPanel>(header1, "sp1");
            var sp2 = Common.GetChildObject<StackPanel>(header1, "sp2");
            sp1.Visibility = Visibility.Visible;
            sp2.Visibility = Visibility.Collapsed;
            textBox = Common.GetChildObject<TextBox>(sp1, "edit");
            resource_name = textBox.Text;
            is_rename = true;
            textBox.Focus();
            textBox.SelectAll();
        }
        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void delete2_Click(object sender, RoutedEventArgs e)
        {
            // Deletes the right-clicked folder, with its files and subfolders, on the server; then
            // removes it from the tree and reloads the caches. The loading dialog gets a 300 ms
            // start before the work and another pause before it is closed.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                Loading loading = new Loading();
                loading.label.Content = "删除中";
                App.Dic["loading"] = loading;
                loading.ShowDialog();
            }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Thread.Sleep(300);
            var parent = selectedItem.Parent as TreeViewItem;
            var xTag = parent.Tag as XTag;
            // Removing the name from its parent's entry in tagNameDic lets a new sibling reuse it.
            if (tagNameDic.ContainsKey(xTag.tagId))
            {
                var list = tagNameDic[xTag.tagId];
                var deletedTag = selectedItem.Tag as XTag;
                if (deletedTag != null)
                {
                    list.Remove(deletedTag.tagName);
                }
            }
            // DeleteFold reads the cached lists, so it has to run before LoadData reloads them.
            DeleteFold(selectedItem.Tag as XTag);
            Thread.Sleep(300);
            if (App.Dic.ContainsKey("loading"))
            {
                var loading = App.Dic["loading"] as Loading;
                if (loading != null)
                {
                    loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                    App.Dic.Remove("loading");
                }
            }
            if (parent != null)
            {
                parent.Items.Remove(selectedItem);
                // From the UI thread, Invoke runs LoadData inline, so tags and resources are
                // reloaded before the badge and the grid are updated.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    LoadData(false, true, true);
                }));
                MessageBox.Show("删除成功");
                UpdateItem(parent, xTag, false);
                refresh_Click(null, null);
            }
            else
            {
                MessageBox.Show("删除失败");
            }
        }
        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="xTag"></param>
        private void DeleteFold(XTag xTag)
        {
            // Deletes a tag, its files and its subtree, reading children from the cached tagList;
            // every request is started without waiting. The tag's own id is sent alone first and,
            // when the tag has children, again together with its direct children: tag 5 with
            // children 7 and 8 sends "5" and then "5,7,8". Recursing into each child repeats this
            // one level down.
            string uri = "schoolApp/cms/xTags/batchDelTags?ids=" + xTag.tagId;
            var response = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(uri,null));

            // 先查数据库里面是否有资源,有则删除
            var list2 = resourcesList.FindAll(c => c.tagId != null && c.tagId == xTag.tagId); // 查询xTag的业务类型的资源
            // Files attached to this tag are removed before its children are visited.
            if (list2 != null && list2.Count > 0)
            {
                DeleteFile(list2);
            }

            // 再查该项是否有子级
            List<string> list = new List<string>();
            list.Add(xTag.tagId + "");
            var list1 = tagList.FindAll(c => c.parentId != null && c.parentId == xTag.tagId && c.categoryId == xTag.categoryId);
            if (list1 != null && list1.Count > 0)
            {
                foreach (var item in list1)
                {
                    list.Add(item.tagId + ""); // 批量添加tag
                }
                if (list.Count > 0)
                {
                    var ids = string.Join(",", list.ToArray());
                    var url1 = "schoolApp/cms/xTags/batchDelTags?ids=" + ids;
                    var response1 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(url1, null));
                    list.Clear();
                }
                foreach (var item in list1)
                {
                    DeleteFold(item);
                }
            }
        }
        private void DeleteFile(List<Resource> list)
        {
            // For each resource, the local copy under Data (named by title) is deleted and a file
            // delete is started. Attachment ids and resource ids are gathered into comma lists,
            // then each list is sent in one batch.
            StringBuilder attachIds = new StringBuilder();
            StringBuilder resIds = new StringBuilder();
            foreach (var res in list)
            {
                string localPath = AppDomain.CurrentDomain.BaseDirectory + "Data\\" + res.title;
                if (File.Exists(localPath))
                {
                    File.Delete(localPath);
                }
                if (res.attachmentId != null)
                {
                    attachIds.Append(res.attachmentId + ",");
                }
                if (res.id != null)
                {
                    resIds.Append(res.id + ",");
                }
                string deleteFile = "schoolApp/files";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("filePath", res.savePath);
                var response = Task.Run(async () => await HttpRequest.TryDeleteAsync<ResponseModel<Object>>(deleteFile, dic));
            }

            if (attachIds.Length > 0)
            {
                // The trailing comma is removed: "a,b," becomes "a,b".
                string attachIdText = attachIds.ToString().Substring(0, attachIds.Length - 1);
                string deleteFile = "schoolApp/v1/api-public/batchDelAttachment?ids=" + attachIdText;
                var response2 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(deleteFile, null));
            }
            // DeleteFold calls this method only with a non-empty list.
            string uri = "schoolApp/cms/resource/remove?ids=" + resIds.ToString().Substring(0, resIds.Length - 1);
            var response1 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(uri, null));
        }
        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void copy_Click(object sender, RoutedEventArgs e)
        {
            // Marks the selected grid row as the copy source. A folder row is matched to the tree
            // child of selectedItem with the same tagId or categoryId. A file row is copied into
            // copiedResource, with the current folder as copiedItem. Item 8 of ContextMenu1 is
            // then shown.
            is_copy = true;
            is_cut = false;
            if ("folder".Equals(selectedResource.resourceType))
            {
                selectedContent = "文件夹";
                foreach (var item in selectedItem.Items)
                {
                    var child = item as TreeViewItem;
                    var xTag = child.Tag as XTag;
                    if (xTag != null)
                    {
                        if (xTag.tagId == selectedResource.tagId)
                        {
                            copiedItem = child;
                            break;
                        }
                    }
                    else
                    {
                        var category = child.Tag as Category;
                        if (category != null)
                        {
                            if (category.categoryId == selectedResource.categoryId)
                            {

                                copiedItem = child;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                selectedContent = "文件";
                // A field-by-field copy, so later changes to the grid row do not alter what gets
                // pasted; resourceType is recomputed from the file name.
                copiedResource = new Resource()
                {
                    id = selectedResource.id,
                    attachmentId = selectedResource.attachmentId,
                    categoryId = selectedResource.categoryId,
                    categoryName = selectedResource.categoryName,
                    title = selectedResource.title,
                    fileName = selectedResource.fileName,
                    createTime = selectedResource.createTime,
                    savePath = selectedResource.savePath,
                    tagId = selectedResource.tagId,
                    fileId = selectedResource.fileId,
                    fileUrl = selectedResource.fileUrl,
                    userId = selectedResource.userId,
                    userName = selectedResource.userName,
                    resourceType = choseType(selectedResource.fileName.Substring(selectedResource.fileName.LastIndexOf(".") + 1).ToLower()),
                    size2 = selectedResource.size2,
                    status = 0
                };
                // expanded is the folder the file was listed in; a cut and paste lowers its badge.
                copiedItem = expanded;
            }
            var menu = Resources["ContextMenu1"] as ContextMenu;
            MenuItem menuItem = menu.Items[8] as MenuItem;
            menuItem.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 剪切
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cut_Click(object sender, RoutedEventArgs e)
        {
            // copy_Click resets is_cut, so the flag is set afterwards.
            copy_Click(null, null);
            is_cut = true;
        }
        /// <summary>
        /// 新建文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void add2_Click(object sender, RoutedEventArgs e)
        {
            // Same as add_Click, except that the new folder goes under selectedItem, the
            // right-clicked item.
            if (selectedItem != null)
            {
                is_rename = false;
                var xTag2 = selectedItem.Tag as XTag;
                XTag xTag = new XTag();
                xTag.tagName = "新建文件夹";
                xTag.parentId = xTag2.tagId;
                xTag.tagType = "other";
                xTag.categoryId = xTag2.categoryId;
                xTag.userId = long.Parse(GlobalAll.user.userId);
                if (selectedItem.Items == null || selectedItem.Items.Count < 1)
                {
                    xTag.sort = 1;
                }
                else
                {
                    var item = selectedItem.Items[selectedItem.Items.Count - 1] as TreeViewItem;
                    var tag = item.Tag as XTag;
                    xTag.sort = tag.sort != null ? tag.sort + 1 : selectedItem.Items.Count + 1;
                }
                selectedItem.IsExpanded = true;
                TreeViewItem treeView = CreateTreeItem(xTag, 0, true);
                selectedItem.Items.Add(treeView);
                if (myTextBox != null)
                {
                    myTextBox.Focus();
                    myTextBox.SelectAll();
                }
            }
        }
        /// <summary>
        /// 右键菜单生成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dg1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicking a row selects it first, so the context menu acts on that row. The
            // direct dg1_SelectionChanged call attaches the row's menu even when the row was
            // already selected and no SelectionChanged event fires.
            var grid = sender as DataGrid;
            var dependencyObject = grid.InputHitTest(e.GetPosition(grid)) as DependencyObject;
            while (dependencyObject != null)
            {
                if (dependencyObject is DataGridRow) break;
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            if (dependencyObject == null)
            {
                return;
            }
            var row = dependencyObject as DataGridRow;
            if (row != null)
            {
                row.Focus();
                grid.SelectedItem = row.DataContext;
                dg1_SelectionChanged(null, null);
            }
        }

        private void LayWindow_Closing(object sender, CancelEventArgs e)
        {
            // On closing, the window also closes any VideoWindow, disposes the VLC provider, drops
            // the "loading" entry from App.Dic, reactivates the main window and calls
            // GlobalAll.FlushMemory.
            VideoWindow videoWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is VideoWindow) as VideoWindow;
            if (videoWindow != null)
            {
                videoWindow.Close();
            }
            this.DisposePlayer();
            if (App.Dic.ContainsKey("loading"))
            {
                var loading = App.Dic["loading"] as Loading;
                if (loading != null)
                {
                    App.Dic.Remove("loading");
                }
            }
            MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.Activate();
                GlobalAll.FlushMemory();
            }
        }

        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the tree once the window is shown, from the caches the constructor filled.
            // Top-level categories are sorted into the share root, each with its child-category
            // count, and the user's folders go into the personal root through LoadXTag2. It then
            // closes any loading dialog and, for teachers with schoolId "1000010", shows item 2 of
            // ContextMenu3.
            var tag = personal.Tag as XTag;
            var list = categories.FindAll(c => c.parentId == null); // 主类型为父节点
            if (list != null && list.Count > 0)
            {
                list = list.OrderBy(c => c.sort).ToList();
            }
            foreach (var item in list)
            {
                var list2 = categories.FindAll(c => c.parentId.ToString() == item.categoryId.ToString()); // child
                share.Items.Add(CreateTreeItem(item, list2.Count));
            }
            // The user's direct folders under the personal root are stored in tagDic under
            // categoryId 1000; Dictionary.Add throws if that key already exists.
            List<XTag> list3 = tagList.FindAll(c => c.parentId == tag.tagId && c.userId.ToString().Equals(GlobalAll.user.userId));
            if (list3 != null && list3.Count > 0)
            {
                tagDic.Add((long)tag.categoryId, list3);
            }
            LoadXTag2(personal); // 动态获取资源类型目录
            // The share badge counts top-level categories only.
            share2.Text = "(" + list.Count + ")";
            if (App.Dic.ContainsKey("loading"))
            {
                var loading = App.Dic["loading"] as Loading;
                if (loading != null)
                {
                    loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                    App.Dic.Remove("loading");
                }
            }
            var schoolTeacher = GlobalAll.teacher.Find(c=>c.schoolId.ToString().Equals("1000010"));
            if(schoolTeacher != null)
            {
                var menu1 = Resources["ContextMenu3"] as ContextMenu;
                MenuItem menuItem = menu1.Items[2] as MenuItem;
                menuItem.Visibility = Visibility.Visible;
            }
        }



        /// <summary>
        /// 拖拽事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Only file drops are accepted, shown with the Link cursor.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// 拖拽事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_Drop(object sender, System.Windows.DragEventArgs e)
        {
            //获取拖动的文件信息
            try
            {
                // Uploads the first dropped file, with the same steps and target rules as
                // upload_Click. Unlike upload_Click, it also sets Type and Size, and it adds the
                // new resource to resourcesList directly instead of reloading. An error in the
                // outer block shows its message without closing the window.
                if (selectedResource == null)
                {
                    var xTag = selectedItem.Tag as XTag;
                    if (xTag == null)
                    {
                        return;
                    }
                    if (!xTag.categoryId.ToString().Equals("1000"))
                    {
                        var schoolTeacher = GlobalAll.teacher.Find(c => c.schoolId.ToString().Equals("1000010"));
                        if (schoolTeacher == null)
                            return;
                    }
                    selectedResource = new Resource()
                    {
                        categoryId = xTag.categoryId,
                        tagId = xTag.tagId,
                    };
                }
                // When several files are dropped, only the first is used.
                var filename = ((Array)e.Data.GetData(System.Windows.DataFormats.FileDrop)).GetValue(0).ToString();
                if (string.IsNullOrEmpty(filename)) return;
                ManualResetEventSlim stored = new ManualResetEventSlim();
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    Loading loading = new Loading();
                    loading.label.Content = "上传中";
                    App.Dic["loading"] = loading;
                    stored.Set();
                    loading.ShowDialog();
                }));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                stored.Wait();
                FileInfo fileInfo = new FileInfo(filename);
                long length = fileInfo.Length;
                string uploadUri = "schoolApp/v1/api-public/upload";
                var response = Task.Run(async () => await HttpRequest.UploadFile<ResponseModel<Attachment>>(uploadUri, filename, filename.Substring(filename.LastIndexOf(".")))).Result;
                if (response == null)
                {
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    MessageBox.Show("上传失败");
                    return;
                }
                var attachment = response.Data;
                if (attachment == null)
                {
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    MessageBox.Show("上传失败");
                    return;
                }
                TimeSpan ts = DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, 0); // 计时器开始
                string t = "0" + Convert.ToInt64(ts.TotalMilliseconds).ToString(); // 毫秒
                Resource resource = new Resource()
                {
                    id = DateTime.Now.ToString("yyyyMMdd") + t,
                    title = attachment.fileName,
                    fileName = attachment.fileName,
                    attachmentId = attachment.id + "",
                    savePath = attachment.filePath,
                    resourceType = choseType(filename.Substring(filename.LastIndexOf(".") + 1).ToLower()),
                    Type = choseType(filename.Substring(filename.LastIndexOf(".") + 1).ToLower()),
                    size2 = length + "" ?? "",
                    Size = length + "",
                    downloadType = "nolimt",
                    categoryId = selectedResource.categoryId,
                    tagId = selectedResource.tagId,
                    userName = GlobalAll.user.userName,
                    userId = GlobalAll.user.userId,
                    status = 0,
                    fileUrl = attachment.fileUrl,
                    fileId = attachment.fileId,
                    createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                };
                try
                {
                    string addFileUri = "schoolApp/cms/resource/add";
                    var response2 = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<Object>>(addFileUri, resource)).Result;
                    if (response2.Code == 1)
                    {
                        if (App.Dic.ContainsKey("loading"))
                        {
                            var loading = App.Dic["loading"] as Loading;
                            if (loading != null)
                            {
                                loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                                App.Dic.Remove("loading");
                            }
                        }
                        // Adding to the cache lets the re-expanded folder show the file at once.
                        resourcesList.Add(resource);
                        MessageBox.Show("上传成功");
                        if (selectedItem != null)
                        {
                            var xTag = selectedItem.Tag as XTag;
                            UpdateItem(selectedItem, xTag);
                            treeView_Expanded(selectedItem, null);
                        }
                    }
                    else
                    {
                        if (App.Dic.ContainsKey("loading"))
                        {
                            var loading = App.Dic["loading"] as Loading;
                            if (loading != null)
                            {
                                loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                                App.Dic.Remove("loading");
                            }
                        }
                        MessageBox.Show("上传失败");
                    }
                }
                catch (Exception ex)
                {
                    GlobalAll.HandleException(ex);
                    if (App.Dic.ContainsKey("loading"))
                    {
                        var loading = App.Dic["loading"] as Loading;
                        if (loading != null)
                        {
                            loading.Dispatcher.Invoke(new Action(() => loading.Close()));
                            App.Dic.Remove("loading");
                        }
                    }
                    return;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
