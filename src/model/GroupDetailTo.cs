/*
 * An identity id listed under a group entry's groupDetailTos.
 */
namespace RJ_Academic_Situation.model
{
    public class GroupDetailTo
    {
        public long? identityId { get; set; }
    }
}
