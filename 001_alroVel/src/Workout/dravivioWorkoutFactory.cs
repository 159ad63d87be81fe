/*
 * Converts workouts between the API's JSON form and workout objects. CreateWorkoutFromApiResult
 * reads a JSON object key by key and skips absent or null keys. It returns null when the type,
 * quality or sharing id falls outside the accepted ranges, then builds segments sorted by their
 * order field and instructions parsed by ParseInstruction. CreateApiJSonFromWorkout writes the
 * reverse, numbering segments by their list position. TryParseVideoPartner guesses a partner from
 * free brand text, and the parser uses it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Json;
using alroVel.Api;

namespace alroVel.Workout
{
    public class dravivioWorkoutFactory
    {
        /// <summary>
        /// Pairs each parsed segment with its API order value, so segments can be sorted before
        /// they are added to the workout.
        /// </summary>
        private struct segmentWithOrder
        {
            public dravivioWorkoutSegment segment;
            public int order;
        }

        /// <summary>
        /// Lower-cases and trims the text, then matches by substring in the order below, so the
        /// first match wins. For example, "Epic Cycle Rides" contains "cycle" and maps to CycleFilm
        /// before "epic" is checked. Null, empty or unmatched text gives Unknown.
        /// </summary>
        public static dravivioWorkoutVideoPartnerType TryParseVideoPartner(string sPartner)
        {
            if (string.IsNullOrEmpty(sPartner))
            {
                return dravivioWorkoutVideoPartnerType.Unknown;
            }

            sPartner = sPartner.ToLower().Trim();

            if (sPartner.Contains("sufferfest"))
            {
                return dravivioWorkoutVideoPartnerType.SufferFest;
            }
            else if (sPartner.Contains("cycle"))
            {
                return dravivioWorkoutVideoPartnerType.CycleFilm;
            }
            else if (sPartner.Contains("ridefit"))
            {
                return dravivioWorkoutVideoPartnerType.RideFit;
            }
            else if (sPartner.Contains("epic"))
            {
                return dravivioWorkoutVideoPartnerType.EpicRides;
            }
            else if (sPartner.Contains("real"))
            {
                return dravivioWorkoutVideoPartnerType.RealRides;
            }

            return dravivioWorkoutVideoPartnerType.Unknown;
        }

        public static dravivioWorkout CreateWorkoutFromApiResult(JsonObjectCollection json)
        {
            var workout = new dravivioWorkout();
            // Indexes the fields by name for lookup. If the JSON holds the same key twice,
            // ToDictionary throws ArgumentException.
            var dict = json.ToDictionary(obj => obj.Name);

            if (dict.ContainsKey("id") && dict["id"].GetValue() != null)
            {
                // Numbers are read through their text, with commas turned into dots and parsed
                // with the invariant culture, so "1,5" becomes 1.5 for the float fields. The same
                // text fails for the integer fields. Nothing here catches a FormatException or
                // OverflowException from these Parse calls, so it reaches the caller.
                workout.Id = int.Parse(dict["id"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }
            workout.UpdateTimestamp = dravivioJsonConvertor.GetLong(json, "lastupdate", workout.UpdateTimestamp);

            if (dict.ContainsKey("userid") && dict["userid"].GetValue() != null)
            {
                workout.UserId = int.Parse(dict["userid"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("username") && dict["username"].GetValue() != null)
            {
                workout.UserName = dict["username"].GetValue().ToString();
            }

            if (dict.ContainsKey("intervaltypeid") && dict["intervaltypeid"].GetValue() != null)
            {
                var typeID = int.Parse(dict["intervaltypeid"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                // Only type ids strictly between the two constants, 0 to 3, are accepted; any
                // other id rejects the whole workout. An absent type key leaves Type at its
                // default and is not checked.
                if (typeID <= dravivioWorkout.dravivioWorkoutTypeMinID || typeID >= dravivioWorkout.dravivioWorkoutTypeMaxID)
                {
                    return null;
                }
                workout.Type = (dravivioWorkoutType)typeID;
            }

            if (dict.ContainsKey("intervalqualityid") && dict["intervalqualityid"].GetValue() != null)
            {
                workout.Quality = (dravivioWorkoutQualityType)int.Parse(dict["intervalqualityid"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            // Quality must be 1 to 3. This check runs even when the key is absent; the default
            // value 0 then fails it, so a workout without intervalqualityid is always rejected.
            if ((int)workout.Quality <= 0 || (int)workout.Quality >= 4)
            {
                return null;
            }

            if (dict.ContainsKey("intervalsharingid") && dict["intervalsharingid"].GetValue() != null)
            {
                workout.Sharing = (dravivioWorkoutSharingType)int.Parse(dict["intervalsharingid"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            // Sharing must be 1 to 4. As with quality, a missing intervalsharingid leaves 0 and
            // rejects the workout.
            if ((int)workout.Sharing <= 0 || (int)workout.Sharing >= 5)
            {
                return null;
            }

            if (dict.ContainsKey("intervalqualityid") && dict["intervalqualityid"].GetValue() != null)
            {
                workout.Quality = (dravivioWorkoutQualityType)int.Parse(dict["intervalqualityid"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }
            if (dict.ContainsKey("name") && dict["name"].GetValue() != null)
            {
                workout.Name = dict["name"].GetValue().ToString();
            }
            workout.Description = dravivioJsonConvertor.GetString(json, "description"). TrimOrNull();
            
            if (dict.ContainsKey("rating") && dict["rating"].GetValue() != null)
            {
                workout.Rating = int.Parse(dict["rating"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("ratingscount") && dict["ratingscount"].GetValue() != null)
            {
                workout.RatingCount = int.Parse(dict["ratingscount"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("relatedcontent") && dict["relatedcontent"].GetValue() != null)
            {
                workout.RelatedContent = dict["relatedcontent"].GetValue().ToString();
            }

            if (dict.ContainsKey("download") && dict["download"].GetValue() != null)
            {
                workout.DownloadLink = dict["download"].GetValue().ToString();
            }

            if (dict.ContainsKey("preview_profile") && dict["preview_profile"].GetValue() != null)
            {
                // Points the profile image at its transparent variant: "x/profile.png" becomes
                // "x/profile_transparent.png". Every ".png" occurrence in the string is replaced.
                workout.PreviewProfileURL = dict["preview_profile"].GetValue().ToString().Replace(".png", "_transparent.png");
            }

            if (dict.ContainsKey("preview") && dict["preview"].GetValue() != null)
            {
                workout.PreviewVideoURL = dict["preview"].GetValue().ToString();
            }

            if (dict.ContainsKey("tss") && dict["tss"].GetValue() != null)
            {
                workout.TSS = float.Parse(dict["tss"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("if") && dict["if"].GetValue() != null)
            {
                workout.IF = float.Parse(dict["if"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("np") && dict["np"].GetValue() != null)
            {
                workout.NormalizedPower = float.Parse(dict["np"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("difficulty") && dict["difficulty"].GetValue() != null)
            {
                workout.Difficulity = float.Parse(dict["difficulty"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("duration") && dict["duration"].GetValue() != null)
            {
                // This value may later be replaced, because the workout recomputes Duration from
                // segment durations when its segment collection reports additions.
                workout.Duration = float.Parse(dict["duration"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (dict.ContainsKey("isfavourite") && dict["isfavourite"].GetValue() != null)
            {
                // The flag may arrive as a JSON boolean or as a number, where any value above 0
                // means true.
                if (dict["isfavourite"] is JsonBooleanValue)
                {
                    workout.IsFavourite = (bool)dict["isfavourite"].GetValue();
                }
                else
                {
                    workout.IsFavourite = int.Parse(dict["isfavourite"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) > 0 ? true : false;
                }
            }

            if (dict.ContainsKey("videobrand") && dict["videobrand"].GetValue() != null)
            {
                workout.VideoBrand = dict["videobrand"].GetValue().ToString();
                // The brand text is kept as given and the partner is guessed from it. A
                // videobrandid further on can override both.
                workout.VideoPartner = TryParseVideoPartner(workout.VideoBrand);
            }

            if (dict.ContainsKey("videobrandid") && dict["videobrandid"].GetValue() != null)
            {
                // An explicit brand id wins over the guessed partner, and for any partner other
                // than Other the brand text becomes the enum name. If the value cannot be cast to
                // int, the exception is swallowed and the brand and partner taken from videobrand
                // stay as they were.
                try
                {
                    workout.VideoPartner = (dravivioWorkoutVideoPartnerType)(int)dict["videobrandid"].GetValue();

                    if (workout.VideoPartner != dravivioWorkoutVideoPartnerType.Other)
                    {
                        workout.VideoBrand = workout.VideoPartner.ToString();
                    }
                }
                catch
                {
                }
            }

            if (dict.ContainsKey("videostreaming") && dict["videostreaming"].GetValue() != null)
            {
                if (dict["videostreaming"] is JsonBooleanValue)
                {
                    workout.StreamRequired = (bool)dict["videostreaming"].GetValue();
                }
                else
                {
                    workout.StreamRequired = int.Parse(dict["videostreaming"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) > 0 ? true : false;
                }
            }
            else
            {
                // An absent or null key means streaming is not required.
                workout.StreamRequired = false;
            }

            if (dict.ContainsKey("certification") && dict["certification"].GetValue() != null)
            {
                // Certification text that matches no case leaves the level at 0, the same result
                // as "new".
                switch (dict["certification"].GetValue().ToString())
                {
                    case "certified": workout.Certification = (int)dravivioWorkoutCertification.certified;
                        break;
                    case "premium": workout.Certification = (int)dravivioWorkoutCertification.premium;
                        break;
                    case "verified": workout.Certification = (int)dravivioWorkoutCertification.verified;
                        break;
                    case "poor": workout.Certification = (int)dravivioWorkoutCertification.poor;
                        break;
                    case "new": workout.Certification = 0;  // basically not for display but delivered by api
                        break;
                }
            }

            if (dict.ContainsKey("videofilename") && dict["videofilename"].GetValue() != null)
            {
                workout.VideoFileName = dict["videofilename"].GetValue().ToString();
            }

            if (dict.ContainsKey("videourl") && dict["videourl"].GetValue() != null)
            {
                workout.VideoURL = dict["videourl"].GetValue().ToString();
            }

            workout.PromoPictureUrl = dravivioJsonConvertor.GetString(json, "promo_picture_url");
            
            // Instructions are read only inside this branch, so a JSON object without a segments
            // array yields a workout with no instructions either.
            if (dict.ContainsKey("segments") && dict["segments"] is JsonArrayCollection)
            {
                var jsonSegments = dict["segments"] as JsonArrayCollection;
                var segmentsList = new List<segmentWithOrder>();
                // Each array element is assumed to be an object. A segments key holding a
                // non-array is treated as if no segments were present.
                foreach (JsonObjectCollection segment in jsonSegments)
                {
                    var workoutSegment = new dravivioWorkoutSegment();
                    var segmentDict = segment.ToDictionary(obj => obj.Name);
                    // A segment without an order value sorts as 0, ahead of any segment with a
                    // positive order.
                    var order = 0;
                    if (segmentDict.ContainsKey("order") && segmentDict["order"].GetValue() != null)
                    {
                        order = int.Parse(segmentDict["order"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (segmentDict.ContainsKey("id") && segmentDict["id"].GetValue() != null)
                    {
                        workoutSegment.ID = int.Parse(segmentDict["id"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (segmentDict.ContainsKey("value") && segmentDict["value"].GetValue() != null)
                    {
                        workoutSegment.Value = float.Parse(segmentDict["value"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (segmentDict.ContainsKey("duration") && segmentDict["duration"].GetValue() != null)
                    {
                        workoutSegment.Duration = float.Parse(segmentDict["duration"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (segmentDict.ContainsKey("value2") && segmentDict["value2"].GetValue() != null)
                    {
                        workoutSegment.SecondaryValue = float.Parse(segmentDict["value2"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    if (segmentDict.ContainsKey("text") && segmentDict["text"].GetValue() != null)
                    {
                        workoutSegment.Text = segmentDict["text"].GetValue().ToString();
                    }

                    if (segmentDict.ContainsKey("mediatime") && segmentDict["mediatime"].GetValue() != null)
                    {
                        workoutSegment.MediaTime = int.Parse(segmentDict["mediatime"].GetValue().ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    segmentsList.Add(new segmentWithOrder()
                    {
                        segment = workoutSegment,
                        order = order
                    });
                }

                // Sorts ascending by order, so orders 3, 1, 2 are added as 1, 2, 3. List.Sort is
                // not stable, so segments that share an order value may end up in any relative
                // order.
                segmentsList.Sort(delegate(segmentWithOrder s1, segmentWithOrder s2) { return s1.order.CompareTo(s2.order); });

                foreach (var segment in segmentsList)
                {
                    workout.Segments.Add(segment.segment);
                }

                var instructions = dravivioJsonConvertor.ParseList(json["instructions"] as JsonArrayCollection, ParseInstruction);
                workout.Instructions.AddRange(instructions);
            }

            // Video sync is switched on when at least one segment carries a positive media time.
            // With no segments it is false.
            workout.SynchronizeVideo = workout.Segments.Any(s => s.MediaTime > 0);
            return workout;
        }

        /// <summary>
        /// The workout as the API's "interval" parameter, with the keys the parser reads; a workout
        /// not yet on the server has no id.
        /// </summary>
        public static string CreateApiJSonFromWorkout(dravivioWorkout workout)
        {
            JsonObjectCollection json = new JsonObjectCollection();
            if (!workout.CreatedLocaly)
                json.Add(new JsonNumericValue("id", workout.Id));
            json.Add(new JsonStringValue("name", workout.Name));
            json.Add(new JsonStringValue("description", workout.Description));
            json.Add(new JsonNumericValue("intervaltypeid", (int)workout.Type));
            json.Add(new JsonNumericValue("intervalsharingid", (int)workout.Sharing));
            JsonArrayCollection segments = new JsonArrayCollection("segments");
            // Order is written as the list index, so incoming order values are renumbered 0, 1, 2
            // and so on, and the parser's sort reproduces the current list order.
            for (int i = 0; i < workout.Segments.Count; i++)
            {
                dravivioWorkoutSegment s = workout.Segments[i];
                segments.Add(new JsonObjectCollection(new JsonObject[] {
                    new JsonNumericValue("order", i), new JsonNumericValue("value", s.Value), new JsonNumericValue("duration", s.Duration),
                    new JsonNumericValue("value2", s.SecondaryValue), new JsonStringValue("text", s.Text), new JsonNumericValue("mediatime", s.MediaTime) }));
            }
            json.Add(segments);
            JsonArrayCollection instructions = new JsonArrayCollection("instructions");
            // Instruction ids are not written back; only start time, show time and text are.
            foreach (dravivioWorkoutInstruction i in workout.Instructions)
                instructions.Add(new JsonObjectCollection(new JsonObject[] {
                    new JsonNumericValue("timefromstart", i.TimeFromStart), new JsonNumericValue("showtime", i.ShowTimeDuration), new JsonStringValue("text", i.Text) }));
            json.Add(instructions);
            return json.ToString();
        }

        /// <summary>
        /// Called by ParseList for each instruction element. It maps the id, timefromstart,
        /// showtime and text keys onto a new instruction.
        /// </summary>
        private static dravivioWorkoutInstruction ParseInstruction(JsonObjectCollection json)
        {
            return new dravivioWorkoutInstruction()
            {
                ID = dravivioJsonConvertor.GetInt(json, "id"),
                TimeFromStart = dravivioJsonConvertor.GetFloat(json, "timefromstart"),
                ShowTimeDuration = dravivioJsonConvertor.GetFloat(json, "showtime"),
                Text = dravivioJsonConvertor.GetString(json, "text")
            };
        }
    }
}
