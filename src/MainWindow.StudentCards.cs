/*
 * Builds and refreshes a wrapped layout of student cards in stu_Panel, parsing one of several XAML
 * template strings per student and adding the result as a Grid child. When the panel is empty and
 * changeList is not, it lays out the whole list: a leading element first, then one card per
 * student. It also sizes the window from the work area and gives each row-end card a margin that
 * marks it. Later calls rebuild only the cards of students in changeList, reading the row-end mark
 * from the card being replaced. Each child's margin at build time is stored in grids at the same
 * index, and the search path uses these to restore every card.
 */
using LayuiWPFStyle;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RJ_Academic_Situation.model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : LayWindow
    {
        /// <summary>
        /// With isSearch it only restores existing cards; otherwise it builds or patches cards, and
        /// does nothing at all while changeList is empty. A student's slot in the panel comes from
        /// its position in stuList, not in the students argument.
        /// </summary>
        private void LoadStu(List<Student> students, bool isSearch = false)
        {

            string source;
            int columns = 0;
            int position = 0;
            // Both window dimensions start at 80% of the work area; the width can grow further in
            // the first-build branch before it is applied to the window.
            double windowHeight = SystemParameters.WorkArea.Height * 0.8;
            double windowWidth = SystemParameters.WorkArea.Width * 0.8;
            if (isSearch)
            {
                // grids is filled in step with stu_Panel.Children during the first build, so index
                // i in both refers to the same card; grids must hold at least as many entries as
                // the panel has children.
                for (int i = 0; i < stu_Panel.Children.Count; i++)
                {
                    Grid grid = stu_Panel.Children[i] as Grid;
                    grid.Visibility = Visibility.Visible;
                    // Makes every card visible again and resets its margin to the value saved when
                    // it was built.
                    grid.Margin = grids[i].Margin;
                }
            }
            else
            {
                if (changeList.Count > 0)
                {
                    Grid firstGrid;
                    // An empty panel means nothing has been built yet, so every student in
                    // students is laid out; otherwise only the changed students are swapped in
                    // place.
                    if (stu_Panel.Children.Count == 0)
                    {
                        using (List<Student>.Enumerator enumerator = students.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                Student student = enumerator.Current;
                                // Collects every score whose identityId has the same string form
                                // as this student's studentId. The count of matches picks the
                                // template below.
                                List<PersonalScore> scores = personalScoresAll.FindAll(delegate (PersonalScore c)
                                {
                                    return c.identityId.ToString().Equals(student.studentId.ToString());
                                });
                                // Card slots follow stuList order. The card lands at panel child
                                // index + 1 because child 0 is the leading element, so position +
                                // 1 is that child index plus one.
                                int index = stuList.IndexOf(student);
                                position = index + 1;
                                if (is_big_screen)
                                {
                                    // columns is set only when index is 0, so this layout relies
                                    // on stuList's first student being visited before any other;
                                    // until then columns is 0.
                                    if (index == 0)
                                    {
                                        // Columns are 260 wide after a 40 margin. Example: a 1920
                                        // work area gives a width of 1536, and 1496 / 260 gives 5
                                        // columns with 196 left over.
                                        columns = (int)((windowWidth - 40.0) / 260.0);
                                        // A leftover strictly between 50 and 200 is widened into
                                        // one more column. In the example, 196 qualifies, so the
                                        // width grows by 200 − 196 + 10 = 14 to 1550 and columns
                                        // becomes 6.
                                        if ((windowWidth - 40.0) % 260.0 > 50.0 && (windowWidth - 40.0) % 260.0 < 200.0)
                                        {
                                            windowWidth += 200.0 - (windowWidth - 40.0) % 260.0 + 10.0;
                                            columns++;
                                        }
                                        // The leading element is added ahead of the first
                                        // student's card and gets its own grids entry, keeping
                                        // grids aligned with the panel children.
                                        UIElement firstElement = (UIElement)XamlReader.Load(XmlReader.Create(new StringReader(student6Xaml)));
                                        stu_Panel.Children.Add(firstElement);
                                        Grid card = firstElement as Grid;
                                        Grid marginHolder = new Grid
                                        {
                                            Margin = card.Margin
                                        };
                                        grids.Add(marginHolder);
                                    }
                                    // More than one score selects student3Xaml; one score or none
                                    // selects student4Xaml. The small-screen branch follows the
                                    // same rule with student1Xaml and student2Xaml.
                                    if (scores != null && scores.Count > 0)
                                    {
                                        if (scores.Count > 1)
                                        {
                                            source = student3Xaml;
                                        }
                                        else
                                        {
                                            source = student4Xaml;
                                        }
                                    }
                                    else
                                    {
                                        source = student4Xaml;
                                    }
                                    UIElement element = (UIElement)XamlReader.Load(XmlReader.Create(new StringReader(source)));
                                    // This is true when the card is the last in its row, counting
                                    // the leading element as slot 0. With 6 columns, index 4 gives
                                    // position 5, and 6 % 6 == 0, so the card at child 5 ends the
                                    // first row.
                                    if (index != 0 && (position + 1) % columns == 0)
                                    {
                                        Grid card = element as Grid;
                                        // The right margin of 0 on a row-end card is also what the
                                        // update path below reads to recognise row ends.
                                        card.Margin = new Thickness(0.0, 0.0, 0.0, 20.0);
                                        stu_Panel.Children.Add(card);
                                        Grid marginHolder = new Grid
                                        {
                                            Margin = card.Margin
                                        };
                                        grids.Add(marginHolder);
                                    }
                                    else
                                    {
                                        // Other cards keep whatever margin their template defines.
                                        stu_Panel.Children.Add(element);
                                        Grid card = element as Grid;
                                        Grid marginHolder = new Grid
                                        {
                                            Margin = card.Margin
                                        };
                                        grids.Add(marginHolder);
                                    }
                                }
                                else
                                {
                                    if (index == 0)
                                    {
                                        // Small-screen columns are 150 wide. Example: a 1250 work
                                        // area gives a width of 1000, and 960 / 150 gives 6
                                        // columns with 60 left over.
                                        columns = (int)((windowWidth - 40.0) / 150.0);
                                        UIElement firstElement = (UIElement)XamlReader.Load(XmlReader.Create(new StringReader(student5Xaml)));
                                        stu_Panel.Children.Add(firstElement);
                                        Grid card = firstElement as Grid;
                                        Grid marginHolder = new Grid
                                        {
                                            Margin = card.Margin
                                        };
                                        grids.Add(marginHolder);
                                        // A leftover strictly between 30 and 100 becomes an extra
                                        // column. With 60, the width grows by 100 − 60 + 10 = 50
                                        // to 1050 and columns becomes 7.
                                        if ((windowWidth - 40.0) % 150.0 > 30.0 && (windowWidth - 40.0) % 150.0 < 100.0)
                                        {
                                            windowWidth += 100.0 - (windowWidth - 40.0) % 150.0 + 10.0;
                                            columns++;
                                        }
                                    }
                                    if (scores != null && scores.Count > 0)
                                    {
                                        if (scores.Count > 1)
                                        {
                                            source = student1Xaml;
                                        }
                                        else
                                        {
                                            source = student2Xaml;
                                        }
                                    }
                                    else
                                    {
                                        source = student2Xaml;
                                    }
                                    UIElement element = (UIElement)XamlReader.Load(XmlReader.Create(new StringReader(source)));
                                    if (index != 0 && (position + 1) % columns == 0)
                                    {
                                        Grid card = element as Grid;
                                        // Small-screen row-end cards get an all-zero margin, which
                                        // the update path also detects through its right side.
                                        card.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                                        stu_Panel.Children.Add(card);
                                        Grid marginHolder = new Grid
                                        {
                                            Margin = card.Margin
                                        };
                                        grids.Add(marginHolder);
                                    }
                                    else
                                    {
                                        stu_Panel.Children.Add(element);
                                        Grid card = element as Grid;
                                        Grid marginHolder = new Grid
                                        {
                                            Margin = card.Margin
                                        };
                                        grids.Add(marginHolder);
                                    }
                                }
                            }
                        }
                        // The window is resized only after a full build; the update path leaves
                        // its size unchanged.
                        base.Height = windowHeight;
                        base.Width = windowWidth;
                    }
                    else
                    {
                        // From here on, the leading element no longer runs Grid_TouchDown1 or
                        // Student1_MouseLeftButtonDown. Removing a handler that is not attached
                        // has no effect in C#.
                        firstGrid = (stu_Panel.Children[0] as Grid);
                        firstGrid.TouchDown -= Grid_TouchDown1;
                        firstGrid.MouseLeftButtonDown -= Student1_MouseLeftButtonDown;
                        // This loop iterates changeList, not the students argument, and rebuilds
                        // each changed card from its current score count.
                        using (List<Student>.Enumerator enumerator = changeList.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                Student student = enumerator.Current;
                                int index = stuList.IndexOf(student);
                                List<PersonalScore> scores = personalScoresAll.FindAll(delegate (PersonalScore c)
                                {
                                    return c.identityId.ToString().Equals(student.studentId.ToString());
                                });
                                if (is_big_screen)
                                {
                                    if (scores != null && scores.Count > 0)
                                    {
                                        if (scores.Count > 1)
                                        {
                                            source = student3Xaml;
                                        }
                                        else
                                        {
                                            source = student4Xaml;
                                        }
                                    }
                                    else
                                    {
                                        source = student4Xaml;
                                    }
                                    UIElement element = (UIElement)XamlReader.Load(XmlReader.Create(new StringReader(source)));
                                    // The old card is removed before the new one is inserted at
                                    // the same child index, so the other cards keep their slots.
                                    // This relies on stuList order being unchanged since the panel
                                    // was built.
                                    Grid oldCard = stu_Panel.Children[index + 1] as Grid;
                                    stu_Panel.Children.RemoveAt(index + 1);
                                    // A right margin of exactly 0 marks the old card as a row end,
                                    // so the replacement gets the row-end margin instead of its
                                    // template default.
                                    if (oldCard.Margin.Right.Equals(0.0))
                                    {
                                        Grid newCard = element as Grid;
                                        newCard.Margin = new Thickness(0.0, 0.0, 0.0, 20.0);
                                        stu_Panel.Children.Insert(index + 1, newCard);
                                        continue;
                                    }
                                    // For cards that are not row ends, the template's own margin
                                    // is kept. grids is not touched on this path.
                                    stu_Panel.Children.Insert(index + 1, element);
                                }
                                else
                                {
                                    if (scores != null && scores.Count > 0)
                                    {
                                        if (scores.Count > 1)
                                        {
                                            source = student1Xaml;
                                        }
                                        else
                                        {
                                            source = student2Xaml;
                                        }
                                    }
                                    else
                                    {
                                        source = student2Xaml;
                                    }
                                    UIElement element = (UIElement)XamlReader.Load(XmlReader.Create(new StringReader(source)));
                                    Grid oldCard = stu_Panel.Children[index + 1] as Grid;
                                    stu_Panel.Children.RemoveAt(index + 1);
                                    // Uses the same row-end check as the big-screen branch,
                                    // restoring the all-zero margin used for small-screen row
                                    // ends.
                                    if (oldCard.Margin.Right.Equals(0.0))
                                    {
                                        Grid newCard = element as Grid;
                                        newCard.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                                        stu_Panel.Children.Insert(index + 1, newCard);
                                        continue;
                                    }
                                    // Puts the new card back at the old card's child index, with
                                    // its template margin.
                                    stu_Panel.Children.Insert(index + 1, element);
                                }
                            }
                        }
                    }
                }
            }

        }
    }
}
