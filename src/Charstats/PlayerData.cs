/*
 * Gathers the logged-in character's record and posts it to the website as a form. PlayerData turns
 * skills, allegiance members and the values kept under the aug and lum keys into flat strings: a
 * member becomes colon-joined fields, and lists become pipe-joined items. Every request, the
 * calendar's included, goes through the static Post, which blocks until the answer comes and hands
 * the outcome to a callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;

namespace Charstats
{
    /// <summary>
    /// A member of the allegiance; the format sent is "name:gender:race:rank:loyalty:leadership:id".
    /// </summary>
    class AllegianceMember
    {
        public string Name = "";
        public int Gender, Race, Rank, Loyalty, Leadership, Id;

        public String GetSendable()
        {
            // With Name "Frodo", Gender 1, Race 1, Rank 2, Loyalty 30, Leadership 40 and Id 300
            // this gives "Frodo:1:1:2:30:40:300"; an untouched member gives ":0:0:0:0:0:0".
            return String.Join(":", Name, Gender, Race, Rank, Loyalty, Leadership, Id);
        }
    }

    /// <summary>
    /// The logged-in character's record beside DataContainer's properties: skills and allegiance,
    /// and the calls that send it to the website.
    /// </summary>
    class PlayerData
    {
        public int Id;
        public Skills Skills = new Skills();
        public string AllegainceName = "";
        public int Followers;
        public int MonarchyFollowers;
        public AllegianceMember Monarch = new AllegianceMember();
        public AllegianceMember Patron = new AllegianceMember();
        private List<AllegianceMember> m_Vassals = new List<AllegianceMember>();
        private IList<string> m_AugKeys = new List<string>();
        private IList<string> m_LumKeys = new List<string>();

        public int Gender { get { return DataContainer.Instance.GetIntValue(113) ?? 0; } }
        public int Race { get { return DataContainer.Instance.GetIntValue(188) ?? 0; } }
        public int Rank { get { return DataContainer.Instance.GetIntValue(30) ?? 0; } }
        public int Leadership { get { return SkillLevel(35); } }
        public int Loyalty { get { return SkillLevel(36); } }

        private int SkillLevel(int id)
        {
            SkillData skill = Skills.GetSkill(id);
            // The level counts the bonus with the raised value, so raised 100 and bonus 10 give
            // 110; a skill that Skills doesn't hold gives 0.
            return skill == null ? 0 : skill.Raised + skill.Bonus;
        }

        public void SetMonarch(string name, int gender, int race, int rank, int loyalty, int leadership, int id)
        {
            Monarch = new AllegianceMember { Name = name, Gender = gender, Race = race, Rank = rank, Loyalty = loyalty, Leadership = leadership, Id = id };
        }

        public void SetPatron(string name, int gender, int race, int rank, int loyalty, int leadership, int id)
        {
            Patron = new AllegianceMember { Name = name, Gender = gender, Race = race, Rank = rank, Loyalty = loyalty, Leadership = leadership, Id = id };
        }

        public void AddVassal(string name, int gender, int race, int rank, int loyalty, int leadership, int id)
        {
            m_Vassals.Add(new AllegianceMember { Name = name, Gender = gender, Race = race, Rank = rank, Loyalty = loyalty, Leadership = leadership, Id = id });
        }

        /// <summary>
        /// AddVassal only appends, so the old vassals stay in the list unless this is called before
        /// the new ones are added.
        /// </summary>
        public void ClearVassals()
        {
            m_Vassals.Clear();
        }

        /// <summary>
        /// The property keys of Data.dis whose recorded values are sent as augs and lums.
        /// </summary>
        public void SetLumAndAugData(IList<string> augKeys, IList<string> lumKeys)
        {
            // The lists are kept by reference, not copied; until this is called both are empty,
            // and augs and lums are sent as empty strings.
            m_AugKeys = augKeys;
            m_LumKeys = lumKeys;
        }

        /// <summary>
        /// "key:value" joined by "|" for each key that has a recorded value: its qword when one is
        /// recorded, else its dword.
        /// </summary>
        private static string GetRecorded(IList<string> keys)
        {
            List<string> values = new List<string>();
            // Each key must be a decimal number; otherwise int.Parse throws a FormatException,
            // which leaves SendDataToServer before anything is posted.
            foreach (int key in keys.Select(int.Parse))
            {
                // The dword is widened to long so both kinds share one type, and a key with
                // neither is skipped. If 218 holds dword 1 and 333 holds dword 5, the keys "218"
                // and "333" give "218:1|333:5".
                long? value = DataContainer.Instance.GetLongValue(key) ?? DataContainer.Instance.GetIntValue(key);
                if (value != null)
                    values.Add(key + ":" + value);
            }
            return String.Join("|", values);
        }

        public void RequestVersionNumber(string path, RequestCallback callback)
        {
            Post(path, new NameValueCollection { { "action", "version" } }, callback);
        }

        public void SendDataToServer(string path, RequestCallback callback, string location)
        {
            // Reads Decorators.Core, so this is only valid between Decorators.Create and Destroy.
            NameValueCollection fields = new NameValueCollection
            {
                { "action", "update" },
                { "name", PluginCoreInfo.CharName },
                { "id", Id.ToString() },
                { "server", Decorators.Core.CharacterFilter.Server },
                { "location", location },
                { "version", PluginCoreInfo.Version.ToString() },
                { "specialized", Skills.GetSkills(eSkillState.Specialized) },
                { "trained", Skills.GetSkills(eSkillState.Trained) },
                { "untrained", Skills.GetSkills(eSkillState.Untrained) },
                { "augs", GetRecorded(m_AugKeys) },
                { "lums", GetRecorded(m_LumKeys) },
                { "allegiancename", AllegainceName },
                { "followers", Followers.ToString() },
                { "monarchyfollowers", MonarchyFollowers.ToString() },
                { "monarch", Monarch.GetSendable() },
                { "patron", Patron.GetSendable() },
                { "vassals", String.Join("|", m_Vassals.Select(vassal => vassal.GetSendable())) }
            };
            foreach (string key in MainView.SettingKeys)
            {
                // Each setting goes under its key in lower case, "ShowLocation" as "showlocation",
                // with the value that GetValue gives, which is null for a key not yet set.
                fields.Add(key.ToLower(), PluginCoreInfo.Setting.GetValue(key));
            }
            Post(path, fields, callback);
        }

        public void SendLogOutMessageToServer(string path, RequestCallback callback, string server, int id)
        {
            Post(path, new NameValueCollection { { "action", "logout" }, { "server", server }, { "id", id.ToString() } }, callback);
        }

        /// <summary>
        /// Posts the form fields and calls back with the answer, or with false and the error's
        /// message, before it returns.
        /// </summary>
        internal static void Post(string path, NameValueCollection fields, RequestCallback callback)
        {
            string answer;
            try
            {
                // UploadValues sends the fields URL-encoded as a form and blocks until the whole
                // answer has come; the answer's bytes are read as UTF-8.
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    answer = Encoding.UTF8.GetString(client.UploadValues(path, "POST", fields));
                }
            }
            catch (WebException exception)
            {
                // Only a WebException becomes a false callback; any other exception reaches the
                // caller, and the callback is not called.
                callback(false, exception.Message);
                return;
            }
            // The success callback runs outside the try, so an exception it throws is not taken
            // for a failed request and reaches the caller.
            callback(true, answer);
        }
    }
}
