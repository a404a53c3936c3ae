/*
 * Fills the main window's score panel with a class-total card followed by one card per student,
 * using one widget set when is_big_screen is true and another when it is false. ShowAvatar walks
 * the given students in order. On the first student it fetches the class add and deduct totals
 * and, outside replay mode, the gift-exchange totals cached in giftRecords, then fills child 0 of
 * stu_Panel. For each student it fills child i+1, where i is that student's position in stuList,
 * with the name, number, gift-reduced scores, a decoration chosen from the score, and an avatar
 * taken from disk, downloaded, or assigned from bigImgList. When a storyboard exists, scored cards
 * also get a floating score image whose animation is added to that storyboard. Network calls here
 * block the UI thread until they return, except the unawaited avatar posts.
 */
using LayuiWPFStyle;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : LayWindow
    {
        /// <summary>
        /// students is walked in its own order, but each card's slot comes from stuList.IndexOf, so
        /// students can be a subset of stuList. The class card is filled only while handling the
        /// first element, so an empty list changes no card. The method reads is_big_screen,
        /// storyboard, assessment_score, startTime, endTime, subject_id, class_id, imgpath and
        /// avatarAction. It writes each Student's avatar, decoration and, in some branches,
        /// totalScore, and it reorders bigImgList.
        /// </summary>
        private void ShowAvatar(List<Student> students)
        {
            // index counts the students handled so far. Its only use is the test against 0 that
            // runs the class-total block once, while the first student is being handled and before
            // that student's own card is filled.
            int index = 0;

            // The Completed handler is attached before any card animation is added to
            // storyboard.Children further down. When storyboard is null, no card gets a floating
            // score image or animation in this call.
            if (storyboard != null)
            {
                storyboard.Completed += Storyboard_Completed;
            }

            foreach (Student item in students)
            {
                // Child 0 of stu_Panel is the class card, so a student's card sits at i + 1. For
                // example, the third student in stuList has i = 2 and fills Children[3], whatever
                // position that student has in the students argument.
                int i = stuList.IndexOf(item);//判断当前学生所在页面位置

                if (!string.IsNullOrEmpty(item.avatar))
                {
                    // Exactly one leading '/' or '\' is removed, so the avatar becomes a path
                    // relative to the working directory and joins BaseUri with a single '/'. For
                    // example, '/upload/a.png' becomes 'upload/a.png'. The stripped value is
                    // written back to the Student, so a repeat call finds no slash and leaves it
                    // unchanged.
                    if (item.avatar.Substring(0, 1).Equals("/") || item.avatar.Substring(0, 1).Equals("\\"))
                    {
                        item.avatar = item.avatar.Substring(1);
                    }
                }

                // The scores are matched by comparing identityId and studentId as strings, so the
                // two ids need not share a type. The number of entries picks the card. More than
                // one entry uses the card with separate add and deduct buttons. Exactly one uses
                // the single-total card. None uses the zero-score card with a star0 decoration.
                List<PersonalScore> stuScore = personalScoresAll.FindAll(c => c.identityId.ToString().Equals(item.studentId.ToString()));
                // Big-screen widgets carry the suffix 6 for the class card, 3 for the two-score
                // card and 4 for the one-score and no-score cards. The normal half further down
                // uses 5, 1 and 2. The halves differ in text size, animation range values and
                // which prebuilt images serve +1 and -1.
                if (is_big_screen)
                {
                    // This block runs while the first student is handled, before that student's
                    // card is filled. giftRecords is therefore loaded, when it loads at all,
                    // before any per-student gift lookup reads it in the same call.
                    if (index == 0)
                    {
                        string action = $"schoolApp/v1/hdkt_pc/getSumByClassId";

                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic.Clear();
                        dic.Add("subjectId", subject_id);
                        dic.Add("classId", class_id);
                        // Time bounds are sent only when both are non-empty. The gift subtraction
                        // below runs only when both are empty. So with exactly one bound set, the
                        // request carries no time range and no gifts are subtracted either.
                        if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
                        {
                            dic.Add("startTime", startTime);
                            dic.Add("endTime", endTime);
                        }

                        // Running the request on the thread pool and blocking with .Result keeps
                        // the await from trying to resume on the blocked UI thread. The UI still
                        // waits for the response. A failed request or a reply without data gives
                        // an empty list, so the class totals show 0 and the students still load.
                        ResponseModel<List<PersonalScore>> sumResponse = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<PersonalScore>>>(action, dic)).Result;

                        List<PersonalScore> all = sumResponse?.Data ?? new List<PersonalScore>();

                        //显示全班头像
                        Grid topGrid = stu_Panel.Children[0] as Grid;
                        // The class card's parts are found by name inside child 0 through
                        // Common.GetChildObject. The names i6, add6, sub6, name6 and id6 must
                        // match the big-screen class card's XAML, and renaming any of them there
                        // means changing these strings too.
                        Image topavatar = Common.GetChildObject<Image>(topGrid, "i6");
                        Button btnTopAdd = Common.GetChildObject<Button>(topGrid, "add6");
                        Button btnTopSub = Common.GetChildObject<Button>(topGrid, "sub6");
                        TextBlock name = Common.GetChildObject<TextBlock>(topGrid, "name6");
                        TextBlock stuId = Common.GetChildObject<TextBlock>(topGrid, "id6");
                        // The class card's hidden id text takes the first student's id, because
                        // this block runs while the first student is being handled.
                        stuId.Text = item.studentId.ToString();

                        //处理边框默认图
                        int imgNum = bigImgList.Count;
                        int changeIndex = (imgNum - 1) <= i ? 0 : i;


                        // The class add total is the sum of all type-1 entries. For example,
                        // entries of 12, 8 and 5 give 25. With no type-1 entries the button shows
                        // 0 and the gift request below is never made, so giftRecords can stay null
                        // for the rest of the call.
                        List<PersonalScore> addScores = all.FindAll(c => c.assessmentType == 1);
                        if (addScores != null && addScores.Count > 0)
                        {
                            int sum = 0;
                            foreach (PersonalScore sc in addScores)
                            {
                                sum += sc.score.Value;
                            }
                            // Outside replay mode, meaning neither startTime nor endTime is set,
                            // the class add total is reduced by the points of every gift record.
                            // While giftRecords is non-null it is reused across calls and is not
                            // fetched again.
                            if (string.IsNullOrEmpty(startTime) && string.IsNullOrEmpty(endTime))
                            {
                                //非复盘数据要减去兑换的分数

                                if (giftRecords == null)
                                {
                                    string actionGift = $"schoolApp/v1/hdkt_pc/getSumGiftRecord";

                                    Dictionary<string, string> dicGift = new Dictionary<string, string>();
                                    dicGift.Add("classId", class_id);
                                    dicGift.Add("subjectId", subject_id);
                                    // A reply of code 1 is cached, an empty list when it has no
                                    // data. A failed or non-1 response leaves the field null, so
                                    // the per-student lookups below subtract nothing and the next
                                    // redraw asks again.
                                    giftRecords = new List<GiftRecord>();
                                    var result = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<GiftRecord>>>(actionGift, dicGift)).Result;
                                    if (result != null && result.Code == 1)
                                    {
                                        if (result.Data != null)
                                        {
                                            giftRecords = result.Data;
                                            // LINQ Sum over nullable giftScore values skips nulls,
                                            // so a record without a score counts as nothing. For
                                            // example, 25 earned with gifts of 4 and 6 leaves 15
                                            // on the class add button.
                                            var exchangedScore = giftRecords.Sum(t => t.giftScore);
                                            sum = sum - (exchangedScore ?? 0);
                                        }
                                    }
                                    else
                                    {
                                        giftRecords = null;
                                    }
                                }
                                else
                                {
                                    // The cached branch does the same subtraction from a
                                    // giftRecords list kept from an earlier call, without a
                                    // request. A cached empty list subtracts 0.
                                    var exchangedScore = giftRecords.Sum(t => t.giftScore);
                                    sum = sum - (exchangedScore ?? 0);
                                }
                            }

                            btnTopAdd.Content = sum;
                        }
                        else
                        {
                            btnTopAdd.Content = 0;
                        }

                        // The class deduct total sums the type-0 entries and gets no gift
                        // adjustment. Because the test compares assessmentType through ToString,
                        // an entry whose type is neither 0 nor 1 counts in neither class total.
                        List<PersonalScore> subScores = all.FindAll(c => c.assessmentType.ToString().Equals("0"));
                        if (subScores != null && subScores.Count > 0)
                        {
                            int sum = 0;
                            foreach (PersonalScore sc in subScores)
                            {
                                sum += sc.score.Value;
                            }
                            btnTopSub.Content = sum;
                        }
                        else
                        {
                            btnTopSub.Content = 0;
                        }

                        name.Text = "全班";

                        // The class image path is "image" joined to imgpath with no separator
                        // added, so imgpath has to supply its own leading separator. Reading the
                        // whole file into a byte array and decoding from a MemoryStream means no
                        // file stream stays open on the image. The stream and bitmap are released
                        // only after the BitmapSource has been built.
                        byte[] arr = File.ReadAllBytes(@"image" + imgpath);
                        MemoryStream ms = new MemoryStream(arr);
                        Bitmap bitmap = new Bitmap(ms);
                        BitmapSource classAvatarSource = ToBitmapSource(bitmap);
                        ms.Close();
                        bitmap.Dispose();
                        topavatar.Source = classAvatarSource;

                        // The class card is wired to the same touch and mouse handlers as the
                        // student cards. The handlers tell the cards apart only through the card
                        // contents, such as the id text set above.
                        topGrid.TouchDown += Grid_TouchDown1;
                        topGrid.MouseLeftButtonDown += Student1_MouseLeftButtonDown;
                    }

                    if (stuScore != null && stuScore.Count > 0)
                    {
                        // With more than one score entry the card from set 3 is used. It has
                        // separate add and deduct buttons, and each is filled from the first entry
                        // of its type that Find returns. Any further entries of the same type are
                        // not shown.
                        if (stuScore.Count > 1)
                        {
                            Grid bottomgrid = stu_Panel.Children[i + 1] as Grid;
                            Image bottomavatar = Common.GetChildObject<Image>(bottomgrid, "i3");
                            Button btnBottomAdd = Common.GetChildObject<Button>(bottomgrid, "add3");
                            Button btnBottomSub = Common.GetChildObject<Button>(bottomgrid, "sub3");
                            TextBlock name = Common.GetChildObject<TextBlock>(bottomgrid, "name3");
                            TextBlock num = Common.GetChildObject<TextBlock>(bottomgrid, "num3");
                            TextBlock stuId = Common.GetChildObject<TextBlock>(bottomgrid, "id3");

                            if (storyboard != null)
                            {
                                //添加动画到班级总分容器
                                Image img_anmi = Common.GetChildObject<Image>(bottomgrid, "img_animation3");
                                // This picks the floating image. Exactly +1 and -1 reuse the
                                // prebuilt bitmapImage1 and bitmapImage2. Any other value is drawn
                                // as 28-point text with a white halo, for example 3 as a green
                                // "+3" and -2 as a pink " -2", since ToString supplies the minus
                                // sign. At 0 the image source is left as it was, but the animation
                                // is still added.
                                if (assessment_score == 1)
                                {
                                    img_anmi.Source = bitmapImage1;
                                }
                                else if (assessment_score == -1)
                                {
                                    img_anmi.Source = bitmapImage2;
                                }
                                else if (assessment_score > 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#0bc99d");
                                    img_anmi.Source = FancyText.BitmapImageFromText("+" + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 28, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                }
                                else if (assessment_score < 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#FF9A9A");
                                    img_anmi.Source = FancyText.BitmapImageFromText(" " + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 28, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                }

                                // Each scored card adds its own child animation to the shared
                                // storyboard, animating Canvas.BottomProperty of its image with
                                // the range values 40 and 150, and repeating forever. Removing the
                                // storyboard check above would send a null storyboard here.
                                storyboard.Children.Add(CreateDoubleAnimation(img_anmi, false, RepeatBehavior.Forever, Canvas.BottomProperty, 40, 150));
                            }

                            // This has to run before the gift lookup below, which matches
                            // GiftRecord.studentId against this text and not against
                            // item.studentId.
                            stuId.Text = item.studentId.ToString();

                            //处理边框默认图
                            int imgNum = bigImgList.Count;
                            int changeIndex = (imgNum - 1) <= i ? (i - (imgNum - 1)) : i;

                            //记录每个界面固定对应的图片路径
                            PersonalScore addScore = stuScore.Find(c => c.assessmentType == 1);
                            // The add score is the first type-1 entry minus this student's gift
                            // points. The subtraction happens only outside replay mode and only
                            // once giftRecords has been loaded. For example, 10 earned with a
                            // 3-point gift shows 7. If several gift records share the id, only the
                            // first one found is subtracted.
                            if (addScore != null)
                            {
                                int score = addScore.score.Value;
                                if (string.IsNullOrEmpty(startTime) && string.IsNullOrEmpty(endTime))
                                {
                                    //非复盘数据要减去兑换的分数
                                    if (giftRecords != null)
                                    {
                                        var gift = giftRecords.Find(c => c.studentId.Equals(stuId.Text));
                                        if (gift != null)
                                        {
                                            score -= gift.giftScore.Value;
                                        }
                                    }
                                }
                                btnBottomAdd.Content = score;
                            }
                            else
                            {
                                btnBottomAdd.Content = 0;
                            }

                            // The deduct entry is shown exactly as stored, and no gift points are
                            // taken off it.
                            PersonalScore subScore = stuScore.Find(c => c.assessmentType == 0);
                            if (subScore != null)
                            {
                                btnBottomSub.Content = subScore.score;
                                // The deduct value is added onto whatever item.totalScore already
                                // holds. This big-screen two-score card is the only place in the
                                // method that accumulates totalScore. Both no-score cards reset it
                                // to 0, and the other scored cards leave it unchanged.
                                item.totalScore += subScore.score.Value;
                            }
                            else
                            {
                                btnBottomSub.Content = 0;
                            }

                            // The tier input is read back from the two buttons, so it is the
                            // gift-reduced add score plus the deduct value as stored.
                            // Convert.ToInt32 turns a null Content into 0. For example, add 7 with
                            // deduct -2 gives 5, which lands in the moon tier.
                            int scoreSum = Convert.ToInt32(btnBottomSub.Content) + Convert.ToInt32(btnBottomAdd.Content);
                            // The tiers run as follows: up to 4 picks a star image, 5 to 24 a
                            // moon, 25 to 144 a sun, 145 to 864 a crown, and anything above 864
                            // stays on crown4. Inside the star tier, exactly 4 gives star4, 1 to 3
                            // give star1 to star3, and 0 or any negative total gives star0.
                            if (scoreSum <= 4)
                            {
                                if (scoreSum == 4)
                                {
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco3");
                                    var bottom_imagePathNext = "image/decoration/star4.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;
                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else if (scoreSum > 0)
                                {
                                    // For totals from 1 to 3, scoreSum % 4 equals the total
                                    // itself, so 3 gives star3.png. A total of 4 never reaches
                                    // this branch, because modulo would turn it into star0.
                                    int curNum = scoreSum % 4;
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco3");
                                    var bottom_imagePathNext = $"image/decoration/star{curNum}.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;
                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else
                                {
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco3");
                                    // This branch is reached for 0 and for every negative total.
                                    // For example, a card at -5 shows star0, since the tiers have
                                    // no band below zero.
                                    var bottom_imagePathNext = "image/decoration/star0.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;
                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                            }
                            else if (scoreSum > 4 && scoreSum <= 24)
                            {
                                // Moon index: showCount is scoreSum / 4, lowered by 1 on an exact
                                // multiple of 4, and the file uses showCount - 1. So 5 to 8 give
                                // moon0 and 9 to 12 give moon1, while 24 gives 6 - 1 = 5 and then
                                // moon4. Each moon image therefore covers four points.
                                int showCount = scoreSum / 4;
                                if (scoreSum % 4 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco3");
                                var bottom_imagePathNext = $"image/decoration/moon{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;
                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (scoreSum > 24 && scoreSum <= 144)
                            {
                                // The sun index uses the same rule with 24. Totals 25 to 48 give
                                // sun0 and 49 to 72 give sun1, while 144 gives 6 - 1 = 5 and then
                                // sun4. Each sun image covers 24 points.
                                int showCount = scoreSum / 24;
                                if (scoreSum % 24 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco3");
                                var bottom_imagePathNext = $"image/decoration/sun{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;
                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (scoreSum > 144 && scoreSum <= 864)
                            {
                                // The crown index uses the same rule with 144. Totals 145 to 288
                                // give crown0 and 289 to 432 give crown1, while 864 gives 6 - 1 =
                                // 5 and then crown4.
                                int showCount = scoreSum / 144;
                                if (scoreSum % 144 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco3");
                                var bottom_imagePathNext = $"image/decoration/crown{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;
                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (scoreSum > 864)
                            {
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco3");
                                // Totals above 864 keep the last crown image, so the decoration
                                // stops changing once a student passes 864.
                                var bottom_imagePathNext = $"image/decoration/crown4.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;
                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }

                            // A null userName shows as an empty name, while stuNo is converted
                            // without a null check.
                            name.Text = item.userName == null ? "" : item.userName.ToString();
                            num.Text = item.stuNo.ToString();

                            //加载头像
                            if (!string.IsNullOrEmpty(item.avatar))
                            {
                                // Avatars come from one of three sources, tried in order. First,
                                // an existing file at the relative path. Next, a download through
                                // Common.SaveImage followed by a read of that path. Last, when the
                                // student has no avatar, the next default image from bigImgList.
                                if (File.Exists(item.avatar))
                                {
                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    MemoryStream ms = new MemoryStream(arr);
                                    Bitmap bitmap = new Bitmap(ms);
                                    BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                    ms.Close();
                                    bitmap.Dispose();

                                    bottomavatar.Source = bitmapSource;
                                }
                                else
                                {
                                    // The image is fetched from BaseUri + "/" + avatar and saved
                                    // to BaseDirectory + avatar with the PNG format. The read that
                                    // follows uses the relative item.avatar, so it picks up the
                                    // saved file where the working directory resolves both paths
                                    // to the same place.
                                    Common.SaveImage(GlobalAll.BaseUri + "/" + item.avatar, GlobalAll.BaseDirectory + item.avatar, System.Drawing.Imaging.ImageFormat.Png);

                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    if (arr != null)
                                    {
                                        MemoryStream ms = new MemoryStream(arr);
                                        Bitmap bitmap = new Bitmap(ms);
                                        BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                        ms.Close();
                                        bitmap.Dispose();

                                        bottomavatar.Source = bitmapSource;
                                    }
                                }
                            }
                            else
                            {
                                // The first path in bigImgList is taken and moved to the end, so
                                // consecutive students without avatars get successive images. For
                                // example, [a, b, c] gives a and leaves [b, c, a]. The chosen path
                                // is stored on the Student, so later calls load it from the file
                                // branch instead of rotating again.
                                item.avatar = bigImgList[0];
                                bigImgList.Remove(item.avatar);
                                bigImgList.Add(item.avatar);
                                byte[] arr = File.ReadAllBytes(item.avatar);
                                MemoryStream ms = new MemoryStream(arr);
                                Bitmap bitmap = new Bitmap(ms);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();

                                bottomavatar.Source = bitmapSource;
                                //上传默认头像
                                Student avatarUpdate = new Student
                                {
                                    id = item.id,
                                    avatar = ("/" + item.avatar),
                                };
                                // The default avatar is posted back with the leading '/' restored,
                                // matching the form the avatar had before it was stripped at the
                                // top of the loop. Only id and avatar are set on the posted
                                // Student.
                                ResponseModel<List<object>> result;
                                // The avatar post is repeated only while the response code is
                                // 2001 and the stored user's acctToken differs from the one just
                                // refused; that token replaces HttpRequest.token before the retry.
                                // Any other code ends the loop, whether or not the upload
                                // succeeded.
                                do
                                {
                                    result = Task.Run(async () => await HttpRequest.TryPostAsync<ResponseModel<List<object>>>(avatarAction, avatarUpdate)).Result;
                                    if (!result.Code.Equals(2001))
                                    {
                                        break;
                                    }
                                    UserBean loginUserBean = GlobalAll.GetUserInfoPC();
                                    if (loginUserBean == null || loginUserBean.acctToken == HttpRequest.token)
                                    {
                                        // With no stored user, or one whose token was just
                                        // refused, StackPanel_MouseLeftButtonDown_3 is called and
                                        // the whole method returns. Students after this one are
                                        // not filled in on this call, and index is not advanced.
                                        StackPanel_MouseLeftButtonDown_3(null, null);
                                        return;
                                    }
                                    HttpRequest.token = loginUserBean.acctToken;
                                } while (true);
                            }

                            // The student card uses the same touch and mouse handlers as the class
                            // card.
                            bottomgrid.TouchDown += Grid_TouchDown1;
                            bottomgrid.MouseLeftButtonDown += Student1_MouseLeftButtonDown;
                        }
                        else
                        {
                            //需要重置菜生成另外一个展示框
                            Grid bottomgrid = stu_Panel.Children[i + 1] as Grid;
                            // With exactly one score entry, the card from set 4 is used. It has
                            // only an add button, and it shows that single entry's score whether
                            // the entry is an add or a deduct.
                            Image bottomavatar = Common.GetChildObject<Image>(bottomgrid, "i4");
                            Button btnBottomAdd = Common.GetChildObject<Button>(bottomgrid, "add4");
                            TextBlock name = Common.GetChildObject<TextBlock>(bottomgrid, "name4");
                            TextBlock num = Common.GetChildObject<TextBlock>(bottomgrid, "num4");
                            TextBlock stuId = Common.GetChildObject<TextBlock>(bottomgrid, "id4");

                            if (storyboard != null)
                            {
                                //添加动画到班级总分容器
                                Image img_anmi = Common.GetChildObject<Image>(bottomgrid, "img_animation4");
                                // The floating image is chosen the same way as on the two-score
                                // big-screen card: the prebuilt images for +1 and -1, 28-point
                                // halo text for other non-zero values, and the same 40 and 150
                                // range values.
                                if (assessment_score == 1)
                                {
                                    img_anmi.Source = bitmapImage1;
                                }
                                else if (assessment_score == -1)
                                {
                                    img_anmi.Source = bitmapImage2;
                                }
                                else if (assessment_score > 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#0bc99d");
                                    img_anmi.Source = FancyText.BitmapImageFromText("+" + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 28, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                }
                                else if (assessment_score < 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#FF9A9A");
                                    img_anmi.Source = FancyText.BitmapImageFromText(" " + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 28, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                }

                                storyboard.Children.Add(CreateDoubleAnimation(img_anmi, false, RepeatBehavior.Forever, Canvas.BottomProperty, 40, 150));
                            }

                            stuId.Text = item.studentId.ToString();

                            //处理边框默认图
                            int imgNum = bigImgList.Count;
                            int changeIndex = (imgNum - 1) <= i ? (i - (imgNum - 1)) : i;

                            if (stuScore != null && stuScore.Count > 0)
                            {
                                // The total starts from the only entry's score, cast from its
                                // nullable type, and is gift-reduced exactly like the add score on
                                // the two-score card. For example, a single entry of 6 with a
                                // 2-point gift shows 4.
                                int total = (int)stuScore[0].score;
                                //非复盘数据要减去兑换的分数
                                if (string.IsNullOrEmpty(startTime) && string.IsNullOrEmpty(endTime))
                                {
                                    if (giftRecords != null)
                                    {
                                        var gift = giftRecords.Find(c => c.studentId.Equals(stuId.Text));
                                        if (gift != null)
                                        {
                                            total -= gift.giftScore.Value;
                                        }
                                    }
                                }
                                btnBottomAdd.Content = total;
                            }
                            else
                            {
                                btnBottomAdd.Content = 0;
                            }

                            //代表累计得分第二阶段开始
                            int scoreSum = Convert.ToInt32(btnBottomAdd.Content);
                            // The tier input is the single displayed total. The star, moon, sun
                            // and crown ranges and the index arithmetic match the two-score card.
                            // For example, 30 gives 30 / 24 = 1 and then sun0.
                            if (scoreSum <= 4)
                            {
                                if (scoreSum == 4)
                                {
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco4");
                                    var bottom_imagePathNext = "image/decoration/star4.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;

                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else if (scoreSum > 0)
                                {
                                    // As on the two-score card, 1 to 3 map to star1 to star3
                                    // because the total is already below 4.
                                    int curNum = scoreSum % 4;
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco4");
                                    var bottom_imagePathNext = $"image/decoration/star{curNum}.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;

                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else
                                {
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco4");
                                    var bottom_imagePathNext = "image/decoration/star0.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;
                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                            }
                            else if (scoreSum > 4 && scoreSum <= 24)
                            {
                                int showCount = scoreSum / 4;
                                if (scoreSum % 4 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco4");
                                // For example, 12 gives 12 / 4 = 3, an exact multiple, which drops
                                // to 2 and then gives moon1.
                                var bottom_imagePathNext = $"image/decoration/moon{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (scoreSum > 24 && scoreSum <= 144)
                            {
                                int showCount = scoreSum / 24;
                                if (scoreSum % 24 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco4");
                                // For example, 48 gives 48 / 24 = 2, an exact multiple, which
                                // drops to 1 and then gives sun0, the same image as 25.
                                var bottom_imagePathNext = $"image/decoration/sun{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (scoreSum > 144 && scoreSum <= 864)
                            {
                                int showCount = scoreSum / 144;
                                if (scoreSum % 144 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco4");
                                // For example, 432 gives 432 / 144 = 3, an exact multiple, which
                                // drops to 2 and then gives crown1.
                                var bottom_imagePathNext = $"image/decoration/crown{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (scoreSum > 500)
                            {
                                //p=864时代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco4");
                                var bottom_imagePathNext = $"image/decoration/crown4.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;
                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            name.Text = item.userName == null ? "" : item.userName.ToString();
                            num.Text = item.stuNo.ToString();
                            // The avatar is loaded exactly as on the two-score card: a local file
                            // first, then a download, then a default image from bigImgList.
                            if (!string.IsNullOrEmpty(item.avatar))
                            {
                                if (File.Exists(item.avatar))
                                {
                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    MemoryStream ms = new MemoryStream(arr);
                                    Bitmap bitmap = new Bitmap(ms);
                                    BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                    ms.Close();
                                    bitmap.Dispose();

                                    bottomavatar.Source = bitmapSource;
                                }
                                else
                                {
                                    // The download goes to BaseDirectory + avatar, and the read
                                    // right after it uses the relative avatar path, as on the
                                    // two-score card.
                                    Common.SaveImage(GlobalAll.BaseUri + "/" + item.avatar, GlobalAll.BaseDirectory + item.avatar, System.Drawing.Imaging.ImageFormat.Png);

                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    if (arr != null)
                                    {
                                        MemoryStream ms = new MemoryStream(arr);
                                        Bitmap bitmap = new Bitmap(ms);
                                        BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                        ms.Close();
                                        bitmap.Dispose();

                                        bottomavatar.Source = bitmapSource;
                                    }
                                }
                            }
                            else
                            {
                                // The same round-robin default applies here: the front path of
                                // bigImgList goes to this student and moves to the end of the
                                // list.
                                item.avatar = bigImgList[0];
                                bigImgList.Remove(item.avatar);
                                bigImgList.Add(item.avatar);
                                byte[] arr = File.ReadAllBytes(item.avatar);
                                MemoryStream ms = new MemoryStream(arr);
                                Bitmap bitmap = new Bitmap(ms);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();

                                bottomavatar.Source = bitmapSource;

                                Student avatarUpdate = new Student
                                {
                                    id = item.id,
                                    avatar = ("/" + item.avatar),
                                };
                                // Unlike the two-score big-screen card, this post is started
                                // without waiting for it. The returned task is not observed, so
                                // the method moves straight on, and its response code, including a
                                // refused token, is not acted on here.
                                HttpRequest.TryPostAsync<ResponseModel<List<object>>>(avatarAction, avatarUpdate);
                            }

                            bottomgrid.TouchDown += Grid_TouchDown1;
                            bottomgrid.MouseLeftButtonDown += Student1_MouseLeftButtonDown;
                        }
                    }
                    else
                    {
                        // With no score entries, the card from set 4 shows 0, and the star0
                        // decoration is applied further down. A default avatar can still be
                        // assigned from bigImgList in this branch, but it is not posted to the
                        // server.
                        Grid bottomgrid = stu_Panel.Children[i + 1] as Grid;
                        Image bottomavatar = Common.GetChildObject<Image>(bottomgrid, "i4");
                        Button btnBottomAdd = Common.GetChildObject<Button>(bottomgrid, "add4");
                        TextBlock name = Common.GetChildObject<TextBlock>(bottomgrid, "name4");
                        TextBlock num = Common.GetChildObject<TextBlock>(bottomgrid, "num4");
                        TextBlock stuId = Common.GetChildObject<TextBlock>(bottomgrid, "id4");
                        stuId.Text = item.studentId.ToString();

                        //处理边框默认图
                        int imgNum = bigImgList.Count;
                        int changeIndex = (imgNum - 1) <= i ? (i - (imgNum - 1)) : i;

                        btnBottomAdd.Content = 0;
                        // totalScore is reset here, so a student without scores loses anything
                        // that earlier calls accumulated on the two-score card.
                        item.totalScore = 0;

                        name.Text = item.userName == null ? "" : item.userName.ToString();
                        num.Text = item.stuNo.ToString();

                        //加载头像
                        if (!string.IsNullOrEmpty(item.avatar))
                        {
                            if (File.Exists(item.avatar))
                            {
                                byte[] arr = File.ReadAllBytes(item.avatar);
                                MemoryStream ms = new MemoryStream(arr);
                                Bitmap bitmap = new Bitmap(ms);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();

                                bottomavatar.Source = bitmapSource;
                            }
                            else
                            {
                                Common.SaveImage(GlobalAll.BaseUri + "/" + item.avatar, GlobalAll.BaseDirectory + item.avatar, System.Drawing.Imaging.ImageFormat.Png);

                                byte[] arrA = File.ReadAllBytes(item.avatar);
                                if (arrA != null)
                                {
                                    MemoryStream ms = new MemoryStream(arrA);
                                    Bitmap bitmap = new Bitmap(ms);
                                    BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                    ms.Close();
                                    bitmap.Dispose();

                                    bottomavatar.Source = bitmapSource;
                                }
                            }
                        }
                        else
                        {
                            // The default avatar is rotated from bigImgList the same way as on the
                            // scored cards. It is stored on the Student but not uploaded.
                            item.avatar = bigImgList[0];
                            bigImgList.Remove(item.avatar);
                            bigImgList.Add(item.avatar);
                            byte[] arr = File.ReadAllBytes(item.avatar);
                            MemoryStream ms = new MemoryStream(arr);
                            Bitmap bitmap = new Bitmap(ms);
                            BitmapSource bitmapSource = ToBitmapSource(bitmap);
                            ms.Close();
                            bitmap.Dispose();

                            bottomavatar.Source = bitmapSource;
                        }

                        //显示底部内容
                        Grid grid_bottom = stu_Panel.Children[i + 1] as Grid;
                        // This is the same grid as bottomgrid, fetched again by index. Its
                        // handlers are wired before the star0 decoration is applied.
                        grid_bottom.TouchDown += Grid_TouchDown1;
                        grid_bottom.MouseLeftButtonDown += Student1_MouseLeftButtonDown;

                        Image bottom_deco = Common.GetChildObject<Image>(grid_bottom, "deco4");
                        // With no scores the decoration is fixed at star0, the same image a zero
                        // or negative total gets on the scored cards.
                        var bottom_imagePathNext = "image/decoration/star0.png";
                        byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                        MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                        Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                        BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                        ms_bottom_next.Close();
                        bottom_bitmapNext.Dispose();

                        bottom_deco.Source = Bottom_bitmapNext;

                        //存储修饰图片路径
                        item.decoration = bottom_imagePathNext;
                    }
                }
                else
                {
                    // The normal layout follows the same steps as the big-screen half, with widget
                    // set 5 for the class card, 1 for two-score cards, and 2 for one-score and
                    // no-score cards.
                    if (index == 0)
                    {
                        string action = $"schoolApp/v1/hdkt_pc/getSumByClassId";

                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic.Clear();
                        dic.Add("subjectId", subject_id);
                        dic.Add("classId", class_id);
                        // Here only startTime is tested, and then both bounds are added. So
                        // whenever startTime is set, endTime is sent as well, whatever it holds.
                        if (!string.IsNullOrEmpty(startTime))
                        {
                            dic.Add("startTime", startTime);
                            dic.Add("endTime", endTime);
                        }

                        // Blocks the UI thread until the class totals arrive; a failed request or
                        // a reply without data gives an empty list, as on the big screen.
                        var sumResponse = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<PersonalScore>>>(action, dic)).Result;

                        List<PersonalScore> all = sumResponse?.Data ?? new List<PersonalScore>();

                        //显示全班头像
                        Grid topGrid = stu_Panel.Children[0] as Grid;
                        // The class card's parts are found by name in child 0 under the
                        // normal-layout names. Only the suffix differs from the big-screen class
                        // card.
                        Image topavatar = Common.GetChildObject<Image>(topGrid, "i5");
                        Button btnTopAdd = Common.GetChildObject<Button>(topGrid, "add5");
                        Button btnTopSub = Common.GetChildObject<Button>(topGrid, "sub5");
                        TextBlock name = Common.GetChildObject<TextBlock>(topGrid, "name5");
                        TextBlock stuId = Common.GetChildObject<TextBlock>(topGrid, "id5");
                        stuId.Text = item.studentId.ToString();

                        //处理边框默认图
                        int imgNum = bigImgList.Count;
                        int changeIndex = (imgNum - 1) <= i ? 0 : i;

                        // The class add total sums the type-1 entries, compared as strings, and it
                        // triggers the same one-time gift fetch when there is at least one entry
                        // and no time bound is set.
                        List<PersonalScore> addScores = all.FindAll(c => c.assessmentType.ToString().Equals("1"));
                        if (addScores != null && addScores.Count > 0)
                        {
                            int sum = 0;
                            foreach (PersonalScore sc in addScores)
                            {
                                sum += sc.score.Value;
                            }

                            // The gift subtraction depends on the same both-empty replay test as
                            // in the big-screen half, so the class add total here matches what the
                            // big screen would show for the same data.
                            if (string.IsNullOrEmpty(startTime) && string.IsNullOrEmpty(endTime))
                            {
                                //非复盘数据要减去兑换的分数
                                if (giftRecords == null)
                                {
                                    string actionGift = $"schoolApp/v1/hdkt_pc/getSumGiftRecord";

                                    Dictionary<string, string> dicGift = new Dictionary<string, string>();
                                    dicGift.Add("classId", class_id);
                                    dicGift.Add("subjectId", subject_id);
                                    // As on the big screen, only a reply of code 1 is cached; a
                                    // failed or non-1 response leaves the field null.
                                    giftRecords = new List<GiftRecord>();
                                    var result = Task.Run(async () => await HttpRequest.TryGetAsync<ResponseModel<List<GiftRecord>>>(actionGift, dicGift)).Result;
                                    if (result != null && result.Code == 1)
                                    {
                                        if (result.Data != null)
                                        {
                                            giftRecords = result.Data;
                                            var exchangedScore = giftRecords.Sum(t => t.giftScore);
                                            sum = sum - (exchangedScore ?? 0);
                                        }
                                    }
                                    else
                                    {
                                        giftRecords = null;
                                    }
                                }
                                else
                                {
                                    // A giftRecords list cached by either layout is reused here,
                                    // so switching layouts between calls does not trigger a new
                                    // request.
                                    var exchangedScore = giftRecords.Sum(t => t.giftScore);
                                    sum = sum - (exchangedScore ?? 0);
                                }
                            }

                            btnTopAdd.Content = sum;
                        }
                        else
                        {
                            btnTopAdd.Content = 0;
                        }

                        // The class deduct total sums the type-0 entries without any gift
                        // adjustment, as in the big-screen half.
                        List<PersonalScore> subScores = all.FindAll(c => c.assessmentType.ToString().Equals("0"));
                        if (subScores != null && subScores.Count > 0)
                        {
                            int sum = 0;
                            foreach (PersonalScore sc in subScores)
                            {
                                sum += sc.score.Value;
                            }
                            btnTopSub.Content = sum;
                        }
                        else
                        {
                            btnTopSub.Content = 0;
                        }

                        name.Text = "全班";

                        // The class image is built the same way as on the big screen, from "image"
                        // + imgpath, read fully into memory before decoding.
                        byte[] arr = File.ReadAllBytes(@"image" + imgpath);
                        MemoryStream ms = new MemoryStream(arr);
                        Bitmap bitmap = new Bitmap(ms);
                        BitmapSource classAvatarSource = ToBitmapSource(bitmap);
                        ms.Close();
                        bitmap.Dispose();
                        topavatar.Source = classAvatarSource;

                        topGrid.TouchDown += Grid_TouchDown1;
                        topGrid.MouseLeftButtonDown += Student1_MouseLeftButtonDown;
                    }

                    if (stuScore != null && stuScore.Count > 0)
                    {
                        // With more than one score entry, the card from set 1 is used, with
                        // separate add and deduct buttons.
                        if (stuScore.Count > 1)
                        {
                            Grid bottomgrid = stu_Panel.Children[i + 1] as Grid;
                            Image bottomavatar = Common.GetChildObject<Image>(bottomgrid, "i1");
                            Button btnBottomAdd = Common.GetChildObject<Button>(bottomgrid, "add1");
                            Button btnBottomSub = Common.GetChildObject<Button>(bottomgrid, "sub1");
                            TextBlock name = Common.GetChildObject<TextBlock>(bottomgrid, "name1");
                            TextBlock num = Common.GetChildObject<TextBlock>(bottomgrid, "num1");
                            TextBlock stuId = Common.GetChildObject<TextBlock>(bottomgrid, "id1");

                            //显示
                            if (storyboard != null)
                            {
                                //添加动画到班级总分容器
                                Image img_anmi = Common.GetChildObject<Image>(bottomgrid, "img_animation1");
                                // In this layout +1 and -1 use the prebuilt bitmapImage3 and
                                // bitmapImage4. Other non-zero values are drawn as 20-point text.
                                if (assessment_score == 1)
                                {
                                    img_anmi.Source = bitmapImage3;
                                }
                                else if (assessment_score == -1)
                                {
                                    img_anmi.Source = bitmapImage4;
                                }
                                else if (assessment_score > 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#0bc99d");
                                    // The rendered text image is stored in the bitmapImage1 field,
                                    // the same field the big-screen cards show for +1, before it
                                    // is assigned to this card.
                                    bitmapImage1 = FancyText.BitmapImageFromText("+" + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 20, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                    img_anmi.Source = bitmapImage1;
                                }
                                else if (assessment_score < 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#FF9A9A");
                                    bitmapImage1 = FancyText.BitmapImageFromText(" " + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 20, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                    img_anmi.Source = bitmapImage1;
                                }

                                // The range values here are 20 and 100, smaller than the
                                // big-screen cards' 40 and 150, so the normal-size cards get a
                                // shorter float.
                                storyboard.Children.Add(CreateDoubleAnimation(img_anmi, false, RepeatBehavior.Forever, Canvas.BottomProperty, 20, 100));
                            }



                            // As on the big screen, this is set before the gift lookup that
                            // matches against this text.
                            stuId.Text = item.studentId.ToString();

                            //处理边框默认图
                            int imgNum = bigImgList.Count;
                            int changeIndex = (imgNum - 1) <= i ? (i - (imgNum - 1)) : i;

                            //记录每个界面固定对应的图片路径
                            PersonalScore addScore = stuScore.Find(c => c.assessmentType.ToString().Equals("1"));
                            // The add and deduct entries are picked by comparing assessmentType as
                            // a string, and only the first entry of each type is used. The add
                            // score is gift-reduced outside replay mode.
                            if (addScore != null)
                            {
                                int score = addScore.score.Value;
                                if (string.IsNullOrEmpty(startTime) && string.IsNullOrEmpty(endTime))
                                {
                                    //非复盘数据要减去兑换的分数
                                    if (giftRecords != null)
                                    {
                                        var gift = giftRecords.Find(c => c.studentId.Equals(stuId.Text));
                                        if (gift != null)
                                        {
                                            score -= gift.giftScore.Value;
                                        }
                                    }
                                }
                                btnBottomAdd.Content = (score);
                            }
                            else
                            {
                                btnBottomAdd.Content = 0;
                            }

                            PersonalScore subScore = stuScore.Find(c => c.assessmentType.ToString().Equals("0"));
                            if (subScore != null)
                            {
                                // Unlike the big-screen two-score card, the deduct score here is
                                // shown but not added to item.totalScore.
                                btnBottomSub.Content = subScore.score;
                            }
                            else
                            {
                                btnBottomSub.Content = 0;
                            }

                            // The tier input is the displayed add value plus the displayed deduct
                            // value. For example, 3 and 1 give 4, which shows star4.
                            int sum = Convert.ToInt32(btnBottomSub.Content) + Convert.ToInt32(btnBottomAdd.Content);
                            //显示底部内容
                            if (sum <= 4)
                            {
                                if (sum == 4)
                                {
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco1");
                                    var bottom_imagePathNext = $"image/decoration/star4.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;

                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else if (sum > 0)
                                {
                                    // For totals from 1 to 3 the modulo leaves the value
                                    // unchanged, so 2 gives star2.png.
                                    int curNum = sum % 4;
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco1");
                                    var bottom_imagePathNext = $"image/decoration/star{curNum}.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;

                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else
                                {
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco1");
                                    var bottom_imagePathNext = $"image/decoration/star0.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;
                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                            }
                            else if (sum > 4 && sum <= 24)
                            {
                                // For example, 13 gives 13 / 4 = 3, which is not an exact
                                // multiple, so the file is moon2.
                                int showCount = sum / 4;
                                if (sum % 4 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco1");
                                var bottom_imagePathNext = $"image/decoration/moon{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (sum > 24 && sum <= 144)
                            {
                                // For example, 72 gives 72 / 24 = 3, an exact multiple, which
                                // drops to 2 and then gives sun1.
                                int showCount = sum / 24;
                                if (sum % 24 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco1");
                                var bottom_imagePathNext = $"image/decoration/sun{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (sum > 144 && sum <= 864)
                            {
                                // For example, 300 gives 300 / 144 = 2, which is not an exact
                                // multiple, so the file is crown1.
                                int showCount = sum / 144;
                                if (sum % 144 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco1");
                                var bottom_imagePathNext = $"image/decoration/crown{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (sum > 864)
                            {
                                //p=864时代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco1");
                                // Any total above 864 keeps the last crown image on normal-size
                                // cards too.
                                var bottom_imagePathNext = $"image/decoration/crown4.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;
                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }

                            name.Text = item.userName == null ? "" : item.userName.ToString();
                            num.Text = item.stuNo.ToString();

                            //加载头像
                            if (!string.IsNullOrEmpty(item.avatar))
                            {
                                // The avatar follows the same three-source order as the big-screen
                                // cards: a local file, a download, or a default image from
                                // bigImgList.
                                if (File.Exists(item.avatar))
                                {
                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    MemoryStream ms = new MemoryStream(arr);
                                    Bitmap bitmap = new Bitmap(ms);
                                    BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                    ms.Close();
                                    bitmap.Dispose();

                                    bottomavatar.Source = bitmapSource;
                                }
                                else
                                {
                                    // The saved path sits under BaseDirectory, while the read uses
                                    // the relative avatar path.
                                    Common.SaveImage(GlobalAll.BaseUri + "/" + item.avatar, GlobalAll.BaseDirectory + item.avatar, System.Drawing.Imaging.ImageFormat.Png);

                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    if (arr != null)
                                    {
                                        MemoryStream ms = new MemoryStream(arr);
                                        Bitmap bitmap = new Bitmap(ms);
                                        BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                        ms.Close();
                                        bitmap.Dispose();

                                        bottomavatar.Source = bitmapSource;
                                    }
                                }
                            }
                            else
                            {
                                // The default avatar is rotated from the front of bigImgList to
                                // its end, so the next student without an avatar gets the
                                // following image.
                                item.avatar = bigImgList[0];
                                bigImgList.Remove(item.avatar);
                                bigImgList.Add(item.avatar);

                                byte[] arr = File.ReadAllBytes(item.avatar);
                                MemoryStream ms = new MemoryStream(arr);
                                Bitmap bitmap = new Bitmap(ms);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();

                                bottomavatar.Source = bitmapSource;

                                Student avatarUpdate = new Student
                                {
                                    id = item.id,
                                    avatar = ("/" + item.avatar),
                                };
                                // The post is not awaited and its result is not checked, so a
                                // token refusal from the server has no effect in this branch.
                                HttpRequest.TryPostAsync<ResponseModel<List<object>>>(avatarAction, avatarUpdate);
                            }

                            bottomgrid.TouchDown += Grid_TouchDown1;
                            bottomgrid.MouseLeftButtonDown += Student1_MouseLeftButtonDown;
                        }
                        else
                        {
                            // With exactly one score entry, the card from set 2 is used. Its
                            // single add button shows that entry's score regardless of its type.
                            Grid bottomgrid = stu_Panel.Children[i + 1] as Grid;
                            Image bottomavatar = Common.GetChildObject<Image>(bottomgrid, "i2");
                            Button btnBottomAdd = Common.GetChildObject<Button>(bottomgrid, "add2");
                            TextBlock name = Common.GetChildObject<TextBlock>(bottomgrid, "name2");
                            TextBlock num = Common.GetChildObject<TextBlock>(bottomgrid, "num2");
                            TextBlock stuId = Common.GetChildObject<TextBlock>(bottomgrid, "id2");

                            if (storyboard != null)
                            {
                                //添加动画到班级总分容器
                                Image img_anmi = Common.GetChildObject<Image>(bottomgrid, "img_animation2");
                                // The floating image choice matches the two-score normal card:
                                // bitmapImage3 for +1, bitmapImage4 for -1, and 20-point text
                                // stored in bitmapImage1 for other non-zero values.
                                if (assessment_score == 1)
                                {
                                    img_anmi.Source = bitmapImage3;
                                }
                                else if (assessment_score == -1)
                                {
                                    img_anmi.Source = bitmapImage4;
                                }
                                else if (assessment_score > 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#0bc99d");
                                    bitmapImage1 = FancyText.BitmapImageFromText("+" + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 20, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                    img_anmi.Source = bitmapImage1;
                                }
                                else if (assessment_score < 0)
                                {
                                    System.Drawing.Color haloColor = System.Drawing.ColorTranslator.FromHtml("#ffffff");
                                    System.Drawing.Color textColor = System.Drawing.ColorTranslator.FromHtml("#FF9A9A");
                                    bitmapImage1 = FancyText.BitmapImageFromText(" " + assessment_score.ToString(), new System.Drawing.Font("Microsoft YaHei", 20, System.Drawing.FontStyle.Regular), textColor, haloColor, 4);
                                    img_anmi.Source = bitmapImage1;
                                }

                                storyboard.Children.Add(CreateDoubleAnimation(img_anmi, false, RepeatBehavior.Forever, Canvas.BottomProperty, 20, 100));
                            }

                            stuId.Text = item.studentId.ToString();

                            //处理边框默认图
                            int imgNum = bigImgList.Count;
                            int changeIndex = (imgNum - 1) <= i ? (i - (imgNum - 1)) : i;

                            //记录每个界面固定对应的图片路径
                            if (stuScore != null && stuScore.Count > 0)
                            {
                                // The single entry's score is cast from its nullable type and then
                                // reduced by this student's first matching gift record, outside
                                // replay mode.
                                int total = (int)stuScore[0].score;
                                if (string.IsNullOrEmpty(startTime) && string.IsNullOrEmpty(endTime))
                                {
                                    //非复盘数据要减去兑换的分数
                                    if (giftRecords != null)
                                    {
                                        var gift = giftRecords.Find(c => c.studentId.Equals(stuId.Text));
                                        if (gift != null)
                                        {
                                            total -= gift.giftScore.Value;
                                        }
                                    }
                                }
                                btnBottomAdd.Content = total;
                            }
                            else
                            {
                                btnBottomAdd.Content = 0;
                            }

                            // The tier input is the single displayed total. For example, 4 shows
                            // star4, and 5 moves the card to moon0.
                            int sum = Convert.ToInt32(btnBottomAdd.Content);
                            if (sum <= 4)
                            {
                                if (sum == 4)
                                {
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco2");
                                    var bottom_imagePathNext = $"image/decoration/star4.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;

                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else if (sum > 0)
                                {
                                    // For totals from 1 to 3, sum % 4 is the total itself. For
                                    // example, 1 gives star1.png.
                                    int curNum = sum % 4;
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco2");
                                    var bottom_imagePathNext = $"image/decoration/star{curNum}.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;
                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                                else
                                {
                                    //代表累计得分第二阶段开始
                                    Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco2");
                                    var bottom_imagePathNext = "image/decoration/star0.png";
                                    byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                    MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                    Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                    BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                    ms_bottom_next.Close();
                                    bottom_bitmapNext.Dispose();

                                    bottom_deco.Source = Bottom_bitmapNext;
                                    //存储修饰图片路径
                                    item.decoration = bottom_imagePathNext;
                                }
                            }
                            else if (sum > 4 && sum <= 24)
                            {
                                int showCount = sum / 4;
                                if (sum % 4 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco2");
                                // For example, 20 gives 20 / 4 = 5, an exact multiple, which drops
                                // to 4 and then gives moon3.
                                var bottom_imagePathNext = $"image/decoration/moon{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (sum > 24 && sum <= 144)
                            {
                                int showCount = sum / 24;
                                if (sum % 24 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco2");
                                // For example, 100 gives 100 / 24 = 4, which is not an exact
                                // multiple, so the file is sun3.
                                var bottom_imagePathNext = $"image/decoration/sun{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (sum > 144 && sum <= 864)
                            {
                                int showCount = sum / 144;
                                if (sum % 144 == 0)
                                {
                                    showCount -= 1;
                                }
                                //代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco2");
                                // For example, 864 gives 864 / 144 = 6, an exact multiple, which
                                // drops to 5 and then gives crown4.
                                var bottom_imagePathNext = $"image/decoration/crown{showCount - 1}.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;

                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }
                            else if (sum > 864)
                            {
                                //p=864时代表累计得分第二阶段开始
                                Image bottom_deco = Common.GetChildObject<Image>(bottomgrid, "deco2");
                                // Totals above 864 keep crown4 here too.
                                var bottom_imagePathNext = $"image/decoration/crown4.png";
                                byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                                MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                                Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                                BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                                ms_bottom_next.Close();
                                bottom_bitmapNext.Dispose();

                                bottom_deco.Source = Bottom_bitmapNext;
                                //存储修饰图片路径
                                item.decoration = bottom_imagePathNext;
                            }

                            name.Text = item.userName == null ? "" : item.userName.ToString();
                            num.Text = item.stuNo.ToString();

                            //加载头像
                            if (!string.IsNullOrEmpty(item.avatar))
                            {
                                // The avatar is loaded in the same order as the other cards: a
                                // local file, then a download, then a rotated default.
                                if (File.Exists(item.avatar))
                                {
                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    MemoryStream ms = new MemoryStream(arr);
                                    Bitmap bitmap = new Bitmap(ms);
                                    BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                    ms.Close();
                                    bitmap.Dispose();

                                    bottomavatar.Source = bitmapSource;
                                }
                                else
                                {
                                    // The download is written under BaseDirectory, and the read
                                    // right after it goes through the relative path.
                                    Common.SaveImage(GlobalAll.BaseUri + "/" + item.avatar, GlobalAll.BaseDirectory + item.avatar, System.Drawing.Imaging.ImageFormat.Png);

                                    byte[] arr = File.ReadAllBytes(item.avatar);
                                    if (arr != null)
                                    {
                                        MemoryStream ms = new MemoryStream(arr);
                                        Bitmap bitmap = new Bitmap(ms);
                                        BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                        ms.Close();
                                        bitmap.Dispose();

                                        bottomavatar.Source = bitmapSource;
                                    }
                                }
                            }
                            else
                            {
                                // The same round-robin default avatar applies, taken from the
                                // front of bigImgList and moved to its end.
                                item.avatar = bigImgList[0];
                                bigImgList.Remove(item.avatar);
                                bigImgList.Add(item.avatar);

                                byte[] arr = File.ReadAllBytes(item.avatar);
                                MemoryStream ms = new MemoryStream(arr);
                                Bitmap bitmap = new Bitmap(ms);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();

                                bottomavatar.Source = bitmapSource;

                                Student avatarUpdate = new Student
                                {
                                    id = item.id,
                                    avatar = ("/" + item.avatar),
                                };
                                // This is a fire-and-forget post of the default avatar, with the
                                // leading '/' restored. Its response is not examined.
                                HttpRequest.TryPostAsync<ResponseModel<List<object>>>(avatarAction, avatarUpdate);
                            }

                            bottomgrid.TouchDown += Grid_TouchDown1;
                            bottomgrid.MouseLeftButtonDown += Student1_MouseLeftButtonDown;
                        }
                    }
                    else
                    {
                        // With no score entries, the card from set 2 shows 0 and totalScore is
                        // reset. Unlike the big-screen no-score card, this card does post a newly
                        // assigned default avatar.
                        Grid bottomgrid = stu_Panel.Children[i + 1] as Grid;
                        Image bottomavatar = Common.GetChildObject<Image>(bottomgrid, "i2");
                        Button btnBottomAdd = Common.GetChildObject<Button>(bottomgrid, "add2");
                        TextBlock name = Common.GetChildObject<TextBlock>(bottomgrid, "name2");
                        TextBlock num = Common.GetChildObject<TextBlock>(bottomgrid, "num2");
                        TextBlock stuId = Common.GetChildObject<TextBlock>(bottomgrid, "id2");
                        stuId.Text = item.studentId.ToString();

                        //处理边框默认图
                        int imgNum = bigImgList.Count;
                        int changeIndex = (imgNum - 1) <= i ? (i - (imgNum - 1)) : i;

                        // A student without scores gets 0 on the card and in totalScore, whatever
                        // an earlier call had accumulated.
                        btnBottomAdd.Content = 0;
                        item.totalScore = 0;
                        name.Text = item.userName == null ? "" : item.userName.ToString();
                        num.Text = item.stuNo.ToString();

                        //加载头像
                        if (!string.IsNullOrEmpty(item.avatar))
                        {
                            if (File.Exists(item.avatar))
                            {
                                byte[] arr = File.ReadAllBytes(item.avatar);
                                MemoryStream ms = new MemoryStream(arr);
                                Bitmap bitmap = new Bitmap(ms);
                                BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                ms.Close();
                                bitmap.Dispose();

                                bottomavatar.Source = bitmapSource;
                            }
                            else
                            {
                                Common.SaveImage(GlobalAll.BaseUri + "/" + item.avatar, GlobalAll.BaseDirectory + item.avatar, System.Drawing.Imaging.ImageFormat.Png);

                                byte[] arr = File.ReadAllBytes(item.avatar);
                                if (arr != null)
                                {
                                    MemoryStream ms = new MemoryStream(arr);
                                    Bitmap bitmap = new Bitmap(ms);
                                    BitmapSource bitmapSource = ToBitmapSource(bitmap);
                                    ms.Close();
                                    bitmap.Dispose();

                                    bottomavatar.Source = bitmapSource;
                                }
                            }
                        }
                        else
                        {
                            // The default avatar is rotated from bigImgList and stored on the
                            // Student, so later calls reuse the same file.
                            item.avatar = bigImgList[0];
                            bigImgList.Remove(item.avatar);
                            bigImgList.Add(item.avatar);
                            byte[] arr = File.ReadAllBytes(item.avatar);
                            MemoryStream ms = new MemoryStream(arr);
                            Bitmap bitmap = new Bitmap(ms);
                            BitmapSource bitmapSource = ToBitmapSource(bitmap);
                            ms.Close();
                            bitmap.Dispose();

                            bottomavatar.Source = bitmapSource;

                            Student avatarUpdate = new Student
                            {
                                id = item.id,
                                avatar = ("/" + item.avatar),
                            };
                            // The post is started without waiting. This is the only no-score card
                            // that uploads the chosen default.
                            HttpRequest.TryPostAsync<ResponseModel<List<object>>>(avatarAction, avatarUpdate);
                        }

                        Grid grid_bottom = stu_Panel.Children[i + 1] as Grid;
                        //显示底部内容
                        Image bottom_deco = Common.GetChildObject<Image>(grid_bottom, "deco2");
                        // Without scores the decoration is fixed at star0, matching a zero total
                        // on the scored cards.
                        var bottom_imagePathNext = "image/decoration/star0.png";
                        byte[] arr_bottom_next = File.ReadAllBytes(bottom_imagePathNext);
                        MemoryStream ms_bottom_next = new MemoryStream(arr_bottom_next);
                        Bitmap bottom_bitmapNext = new Bitmap(ms_bottom_next);
                        BitmapSource Bottom_bitmapNext = ToBitmapSource(bottom_bitmapNext);
                        ms_bottom_next.Close();
                        bottom_bitmapNext.Dispose();

                        bottom_deco.Source = Bottom_bitmapNext;

                        //存储修饰图片路径
                        item.decoration = bottom_imagePathNext;

                        // These handlers are wired after the decoration here, the reverse of the
                        // big-screen no-score card. Both orders end with the same card state.
                        grid_bottom.TouchDown += Grid_TouchDown1;
                        grid_bottom.MouseLeftButtonDown += Student1_MouseLeftButtonDown;
                    }

                }
                // This runs after every student the loop finishes. Only the first value, 0,
                // changes behaviour, by running the class-total block.
                index++;
            }
        }
    }
}
