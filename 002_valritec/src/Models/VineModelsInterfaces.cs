/*
 * Declares small contracts for models that carry a thumbnail, avatar or venue category icon URL or
 * a collection of VineEntity items, plus an enum of entity kinds whose capitalized members alias
 * the lowercase ones.
 */
using System.Collections.ObjectModel;

namespace valritec.Models
{
    #region derivative
    
    #endregion
    #region core_elements

    public interface IVineThumbnail
    {
        string ThumbnailUrl { get; set; }
    }

    public interface IVineAvatar
    {
        string AvatarUrl { get; set; }
    }

    public interface IVineVenueCategoryIcon {
        string VenueCategoryIconUrl {get;set;}
    }

    public interface IVineRecordWithEntities
    {
        ObservableCollection<VineEntity> Entities {get;set;}
    }


    #endregion
    #region indirect_elements

    public enum EntityType
    {
        mention,
        user,
        tag,
        post,
        /// <summary>
        /// Each alias shares its target's value, so User equals user (1), VerifiedUser equals
        /// mention (0) and Video equals post (3).
        /// </summary>
        User = user,
        VerifiedUser = mention,
        Tag = tag,
        Video = post
    }
    #endregion
    #region deprecated_stuff
    #endregion

}
