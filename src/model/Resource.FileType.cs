/*
 * Adds file-type and user-image text properties to the partial Resource entity.
 */
using System;

namespace RJ_Academic_Situation.model
{
    /// <summary>
    /// (Resource)实体类
    /// </summary>
    public partial class Resource
    {
        public string fileType { get; set; }
        public string userimg { get; set; }
    }
}
