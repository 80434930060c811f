/*
 * Checks that a timeline JSON response, deserialized with Newtonsoft.Json into the model types,
 * yields the display texts the pages show: short counts, singular or plural wording, relative
 * timestamps and profile links. Creation times are set relative to the current UTC time, so "3h"
 * and "2d" hold on every run.
 */
using System;
using Newtonsoft.Json;
using valritec.Models;
using Xunit;

namespace Tests
{
    public class TimelineDisplayTests
    {
        private const string Timeline = @"{""success"":true,""data"":{""count"":2,""records"":[
            {""postId"":1,""userId"":7,""username"":""ann"",""description"":""hi @bob"",""created"":""{0}"",
             ""likes"":{""count"":1500,""records"":[]},""comments"":{""count"":1,""records"":[]},""reposts"":{""count"":0,""records"":[]},
             ""entities"":[{""type"":""user"",""id"":8,""title"":""bob"",""range"":[3,7]}]},
            {""postId"":2,""userId"":8,""username"":""bob"",""avatarUrl"":null,""created"":""{1}"",
             ""likes"":{""count"":1,""records"":[{""username"":""ann"",""likeid"":5}]},""comments"":{""count"":0,""records"":[]},""reposts"":{""count"":0,""records"":[]}}]}}";

        [Fact]
        public void TimelineJsonGivesTheTextsThePagesShow()
        {
            // Plain Replace is used because string.Format would reject the JSON's own braces.
            var json = Timeline.Replace("{0}", DateTime.UtcNow.AddHours(-3).ToString("s")).Replace("{1}", DateTime.UtcNow.AddDays(-2).ToString("s"));

            var records = JsonConvert.DeserializeObject<VineBaseServerResponse<VineTimelineData>>(json).Data.Records;

            // 1500 is expected to shorten to "1.5k".
            Assert.Equal("1.5k likes", records[0].LikesCountDisplay);
            Assert.Equal("1.5k people", records[0].LikesDisplay);
            Assert.Equal("1 comment", records[0].CommentsCountDisplay);
            Assert.Equal("3h", records[0].GetTimestamp);
            Assert.Equal(EntityType.User, records[0].Entities[0].Type);
            Assert.Equal("/VineProfilePage.xaml?user_id=7", records[0].PosterTargetUrl);
            Assert.Equal("1 like", records[1].LikesCountDisplay);
            // With a single liker, the liker's name is shown, paired with the singular suffix.
            Assert.Equal("ann", records[1].LikesDisplay);
            Assert.Equal("likes this", records[1].LikeSuffix);
            Assert.Equal("2d", records[1].GetTimestamp);
            // A zero comment count is expected to show nothing.
            Assert.Equal("", records[1].CommentsCountDisplay);

            // A user without an avatar may come with "avatarUrl": null.
            Assert.Equal("bob", JsonConvert.DeserializeObject<VineUserListData>(@"{""records"":[{""username"":""bob"",""avatarUrl"":null}]}").UserRecords[0].Username);
            Assert.Equal("bob", JsonConvert.DeserializeObject<VineProfileData>(@"{""username"":""bob"",""avatarUrl"":null}").Username);
        }
    }
}
