/*
 * Holds one student's score record for one assessment. Value equality and hashing use only
 * identityId, score and assessmentType, so records with different ids, classes or creation times
 * still match when those three agree.
 */
using System;

namespace RJ_Academic_Situation.model
{
    public class PersonalScore
    {
        public long? id { get; set; }
        public long? classId { get; set; }
        public int? subjectId { get; set; }
        public long? identityId { get; set; }
        public int? assessmentId { get; set; }

        /// <summary>
        /// 考试类型 1月考 2期中考试 3期末考试 4单元5中考6高考
        /// </summary>
        public int? assessmentType { get; set; }
        public int? score { get; set; }
        public string userId { get; set; }
        public DateTime? createTime { get; set; }
        /// <summary>
        /// Id, classId, subjectId, assessmentId, userId and createTime are ignored here. Two nulls
        /// in the same field compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            PersonalScore personalScore = obj as PersonalScore;
            if (personalScore == null) return false;
            if (personalScore.assessmentType == assessmentType && personalScore.identityId == identityId && personalScore.score == score)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The sum stays null when identityId or score is null, because the trailing default is
            // itself null.
            long? hashCode = identityId + score ?? default;
            hashCode = hashCode + assessmentType ?? default;
            // With identityId 10, score 90 and assessmentType 2 the hash is 102. If any of the
            // three is null, the hash is 0.
            return (int)(hashCode ?? 0);
        }
    }
}
