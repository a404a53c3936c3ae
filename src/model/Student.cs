/*
 * Holds a student row. Equality hinges on id, plus the name when the compared object has one.
 * Hashing returns id, which every equal pair shares.
 */
using System;

namespace RJ_Academic_Situation.model
{
    public class Student
    {
        public int id { set; get; } //学生编号（小编号）
        public String userName { set; get; }//姓名
        public String image { set; get; }//头像
        public DateTime? createTime { set; get; }
        public DateTime? updateTime { set; get; }
        public Nullable<int> updateBy { set; get; }//操作者
        public Nullable<int> classId { set; get; }//班级编号（小编号）
        public Nullable<Int64> schoolId { set; get; }//学校编号
        public Nullable<int> is_del { set; get; }
        public Nullable<int> personCode { set; get; }
        public Nullable<int> roleId { set; get; }
        public Nullable<int> isDel { set; get; }
        public Nullable<Int64> studentId { set; get; }//编号大编号
        public String telephone { set; get; }
        public String avatar { set; get; }
        public String decoration { set; get; }
        public Nullable<int> totalScore { set; get; }//个人总分
        public String rank { set; get; }
        public String sort { set; get; }

        public Nullable<int> stuNo { set; get; }//学号


        /// <summary>
        /// The argument's userName picks the rule. If it is non-empty, id and userName must both
        /// match: id 5 "Li" against id 5 "Li" is equal, and id 5 "Wang" is not. If it is null or
        /// empty, only id is compared, so any local name passes.
        /// </summary>
        public override bool Equals(object obj)
        {
            Student student = obj as Student;
            if (student == null) return false;
            if (!string.IsNullOrEmpty(student.userName))
            {
                // If this instance's userName is null, Equals on the other's name returns false
                // here.
                if (student.id == id && student.userName.Equals(userName))
                {
                    return true;
                }
            }
            else
            {
                if (student.id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The id is returned directly, so students with equal ids share a bucket whatever their
        /// names.
        /// </summary>
        public override int GetHashCode()
        {
            return this.id;
        }

    }
}
