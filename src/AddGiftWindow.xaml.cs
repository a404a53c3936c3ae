/*
 * A WPF window for creating a gift from a name and a score. The score is either typed in or picked
 * from a row of preset score chips that are cloned from a template when the window loads. The
 * field beforeGrid holds the chip picked last; the chip handlers set it and the submit handler
 * reads it when no score is typed. On submit the window posts one gift, or one copy per student in
 * the main window's send list, then reports the outcome and closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// AddGiftWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddGiftWindow : LayuiWPFStyle.LayWindow
    {
        public AddGiftWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The preset chip currently highlighted. It stays null until a chip is clicked or touched,
        /// and submit refuses an empty score while it is null.
        /// </summary>
        private Grid beforeGrid;
        /// <summary>
        /// Runs once on load. It wires the placeholders and then builds the chip row inside wp.
        /// </summary>
        private void LayWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.textName.TouchDown += TextName_TouchDown;
            this.textScore.TouchDown += TextScore_TouchDown;

            this.textName.MouseLeftButtonDown += TextName_MouseLeftButtonDown;
            this.textScore.MouseLeftButtonDown += TextScore_MouseLeftButtonDown;

            // The preset scores; each value becomes one chip.
            List<int> list = new List<int>() { 10, 20, 30, 40, 50, 60, 70, 80 };
            //序列化UI对象
            string templateXaml = XamlWriter.Save(grid_temp);
            //序列化的UI对象有一个关联问题父对象
            UIElement customScoreBox = wp.Children[wp.Children.Count - 1];
            //清除对象的父对象
            wp.Children.RemoveAt(wp.Children.Count - 1);
            // Each chip is re-parsed from the saved template text, so every pass gets a new,
            // parentless element. wp ends up holding the chips 10 through 80, with the custom
            // score box last.
            for (int i = 0; i < list.Count; i++)
            {
                var num = list[i];
                //成成新的UI对象，前提是数据变化了
                var childStr = new StringReader(templateXaml);
                XmlReader childReader = XmlReader.Create(childStr);
                UIElement element = (UIElement)XamlReader.Load(childReader);
                Grid child = element as Grid;
                // The number label inside each copy is found by the name tb_num1; the click
                // handler and submit look it up by the same name.
                TextBlock childText = Common.GetChildObject<TextBlock>(child, "tb_num1");

                childText.Text = num + "";
                // The copy keeps whatever visibility the template grid had, so it is made visible
                // here.
                child.Visibility = Visibility.Visible;
                child.TouchDown += Grid_TouchDown;
                child.MouseLeftButtonDown += Grid_MouseLeftButtonDown;
                wp.Children.Add(element);
                
            }

            // The custom score box is added back after the chips, so it stays the last child of
            // wp.
            wp.Children.Add(customScoreBox);


        }

        /// <summary>
        /// A click on the placeholder moves focus to the score box under it.
        /// </summary>
        private void TextScore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtScore.Focus();
        }

        private void TextName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            txtName.Focus();
        }

        /// <summary>
        /// Marking the touch handled stops it from also arriving as a mouse click; focus then goes
        /// to the box under the placeholder.
        /// </summary>
        private void TextScore_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            this.txtScore.Focus();
        }

        private void TextName_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            this.txtName.Focus();
        }

        /// <summary>
        /// Keeps a single chip highlighted at a time. The previous chip is reset to grey text on
        /// white, the clicked chip gets green text on a pale green fill, and it is remembered for
        /// submit. The event args are never read.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BrushConverter bc = new BrushConverter();
            if (this.beforeGrid != null)
            {
                TextBlock tb_num = Common.GetChildObject<TextBlock>(this.beforeGrid, "tb_num1");
                tb_num.Foreground = (Brush)bc.ConvertFrom("#333333");
                Ellipse outer = Common.GetChildObject<Ellipse>(this.beforeGrid, "outer");
                outer.Fill = (Brush)bc.ConvertFrom("#ffffff");
            }

            Grid grid = sender as Grid;
            TextBlock selectedNum = Common.GetChildObject<TextBlock>(grid, "tb_num1");
            selectedNum.Foreground = (Brush)bc.ConvertFrom("#0BC99D");
            Ellipse selectedOuter = Common.GetChildObject<Ellipse>(grid, "outer");
            selectedOuter.Fill = (Brush)bc.ConvertFrom("#E3FEF8");
            this.beforeGrid = grid;
        }
        /// <summary>
        /// Reuses the click logic for touch; passing null event args works because that handler
        /// ignores them.
        /// </summary>
        private void Grid_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            Grid grid = sender as Grid;
            Grid_MouseLeftButtonDown(grid, null);
        }
        /// <summary>
        /// The placeholder is hidden while the box holds text and shown again once it is emptied;
        /// Hidden keeps its layout space.
        /// </summary>
        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtName.Text) && this.txtName.Text.Length > 0)
            {
                this.textName.Visibility = Visibility.Hidden;
            }
            else
            {
                this.textName.Visibility = Visibility.Visible;
            }
        }

        private void txtScore_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtScore.Text) && this.txtScore.Text.Length > 0)
            {
                this.textScore.Visibility = Visibility.Hidden;
            }
            else
            {
                this.textScore.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Checks run in this order: the name is required, the name may be at most 10 characters,
        /// and then the score is resolved. A typed score takes priority over a selected chip.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                MessageBox.Show("名称不能为空");
                return;
            }

            if (this.txtName.Text.Length > 10)
            {
                MessageBox.Show("名称不能大于长度10");
                return;
            }


            model.Gift gift = null;

            if (!string.IsNullOrEmpty(this.txtScore.Text))
            {
                // Any exception raised in this block, for example from Convert on input such as
                // "12.5" or a value beyond the int range, shows the integer-only message and stops
                // the submit.
                try
                {
                    gift = new model.Gift();
                    int score = Convert.ToInt32(this.txtScore.Text);
                    gift.createBy = GlobalAll.user.userId;
                    gift.giftImg = "/image/gift/gift.png";
                    gift.giftName = this.txtName.Text;
                    gift.giftScore = score;
                }
                catch (Exception)
                {
                    MessageBox.Show("输入的数值只能是整数");
                    return;
                }
            }
            else
            {
                // With no typed score, the score comes from the selected chip. Its label always
                // holds one of the preset numbers, so the conversion below gets an integer string.
                if (this.beforeGrid == null)
                {
                    MessageBox.Show("请选择或输入积分");
                    return;
                }
                TextBlock tb_num = Common.GetChildObject<TextBlock>(this.beforeGrid, "tb_num1");
                int score = Convert.ToInt32(tb_num.Text);
                gift = new model.Gift();
                gift.createBy = GlobalAll.user.userId;
                gift.giftImg = "/image/gift/gift.png";
                gift.giftName = this.txtName.Text;
                gift.giftScore = score;
            }

            if (gift != null)
            {
                string url = "schoolApp/v1/hdkt_pc/addGift";
                List<model.Gift> giftList = new List<model.Gift>();
                // From prize mode's 发放 the gift goes to each ticked student of the open class;
                // from the header's button it is a new gift of the catalogue.
                MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                // When the main window has students queued for sending, each one gets its own copy
                // of the gift carrying that student's id and the main window's class and subject
                // ids. For example, three queued students give three gifts that share a name and
                // score. Otherwise the single gift is posted unchanged.
                if (mainWindow.sendGiftList != null && mainWindow.sendGiftList.Count > 0)
                {
                    foreach (model.Student student in mainWindow.sendGiftList)
                    {
                        giftList.Add(new model.Gift { createBy = gift.createBy, giftImg = gift.giftImg, giftName = gift.giftName, giftScore = gift.giftScore,
                            studentId = student.studentId.ToString(), classId = mainWindow.class_id, subjectId = mainWindow.subject_id });
                    }
                }
                else
                {
                    giftList.Add(gift);
                }
                // The post runs on a pool thread and the UI thread blocks on Result until it ends;
                // awaiting it here would resume on the blocked UI thread. A post that throws or is
                // refused leaves ret null and counts as a failure.
                model.ResponseModel<List<model.GiftRecord>> ret = null;
                try
                {
                    ret = System.Threading.Tasks.Task.Run(async () => await HttpRequest.TryPostAsync<model.ResponseModel<List<model.GiftRecord>>>(url, giftList)).Result;
                }
                catch (Exception ex)
                {
                    GlobalAll.HandleException(ex);
                }
                // Only a response whose Code is 1 counts as success.
                if (ret != null && ret.Code == 1)
                {
                    MessageBox.Show("创建成功");
                }
                else
                {
                    MessageBox.Show("创建失败");
                }
                // The window closes after every attempt that reaches the post, whether it succeeds
                // or fails.
                this.Close();
            }
           
        }

        private void button1_TouchDown(object sender, TouchEventArgs e)
        {
            // Marking the touch handled keeps it from being promoted to a mouse click that would
            // post the gift a second time.
            e.Handled = true;
            // Null arguments are passed on because button1_Click reads neither its sender nor its
            // event args.
            button1_Click(null, null);
        }
    }
}
