/*
 * Join row that ties one user to one image file; a user may have several.
 */
using System.ComponentModel.DataAnnotations.Schema;
using NORNEZA.Infrastructure.Core;

namespace NORNEZA.BaseData.Domain.Entities.FM
{
    /// <summary>用户签名文件</summary>
    public class T_FM_USER_SIGN_FILE : EntityBase
    {
        public Guid USER_ID { get; set; }

        [ForeignKey(nameof(USER_ID))]
        public T_FM_USER Nav_User { get; set; }

        public Guid IMG_FILE_ID { get; set; }

        /// <summary>
        /// The full chain from a user is the include path "Nav_UserSignFiles.Nav_ImgFile.Nav_File".
        /// </summary>
        [ForeignKey(nameof(IMG_FILE_ID))]
        public T_PF_IMG_FILE Nav_ImgFile { get; set; }
    }
}
