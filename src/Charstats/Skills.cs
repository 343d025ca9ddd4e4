/*
 * Tracks a character's skills in three dictionaries keyed by skill id, one for each eSkillState
 * level, and turns them into text. UpdateSkill inserts a SkillData or copies its values into the
 * stored one. MoveSkill shifts an entry between levels, GetSkill finds it in any level, and
 * GetSkills joins one level's entries. Each level's dictionary sits at the state's numeric value
 * minus one, so the code expects states numbered 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Decal.Adapter;
using Decal.Adapter.Wrappers;

namespace Charstats
{
    class SkillData
    {
        private int m_Id;
        public int Id
        {
            get { return m_Id; }
        }

        private int m_Raised;
        public int Raised
        {
            get { return m_Raised; }
        }

        private long m_Xp;
        public long Xp
        {
            get { return m_Xp; }
        }

        private int m_Bonus;
        public int Bonus
        {
            get { return m_Bonus; }
        }

        public SkillData(int id, int raised, int xp, int bonus)
        {
            m_Id = id;
            m_Raised = raised;
            if (xp < 0)
            {
                // Negative xp is the unsigned 32-bit value the server sent, xp + 2^32, held in the
                // long; for example, xp = -1 gives remainder 2147483646 and m_Xp 4294967295. Adding a
                // negative xp to Int32.MaxValue cannot overflow.
                int remainder = Int32.MaxValue + xp;
                // The + 2 restores the two ones lost by using Int32.MaxValue (2^31 - 1) twice:
                // (2^31 - 1) + (2^31 - 1 + xp) + 2 = 2^32 + xp.
                this.m_Xp = ((long)Int32.MaxValue + remainder + 2);
            }
            else
            {
                this.m_Xp = xp;

            }
            m_Bonus = bonus;
        }

        /// <summary>
        /// Copies every value but Id, so anyone holding this object sees the new values.
        /// </summary>
        public void Update(SkillData data)
        {
            this.m_Raised = data.Raised;
            this.m_Xp = data.Xp;
            this.m_Bonus = data.Bonus;
        }

        public String GetSendable()
        {
            return String.Concat(this.Id, ":", this.Raised, ":", this.Xp, ":", this.Bonus);
        }
    }

    class Skills
    {
        Dictionary<int,SkillData>[] m_Skills;
        public Skills()
        {
            m_Skills = new Dictionary<int,SkillData>[3];
            m_Skills[(int)eSkillState.Specialized - 1] = new Dictionary<int,SkillData>();
            m_Skills[(int)eSkillState.Trained - 1] = new Dictionary<int, SkillData>();
            m_Skills[(int)eSkillState.Untrained - 1] = new Dictionary<int, SkillData>();
        }

        public void UpdateSkill(eSkillState skillstate, SkillData skilldata)
        {
            int index = (int)skillstate - 1;
            if (m_Skills[index].ContainsKey(skilldata.Id))
            {
                // The stored entry is updated in place rather than replaced, so objects returned
                // earlier by GetSkill stay current.
                m_Skills[index][skilldata.Id].Update(skilldata);
            }
            else
            {                
                m_Skills[index].Add(skilldata.Id, skilldata);
            }            
        }

        /// <summary>
        /// The removal pass covers every level, the target included, so the final Add never meets a
        /// duplicate key. If no level holds the id, null is stored under it.
        /// </summary>
        public void MoveSkill(int id, eSkillState newSkillState)
        {
            SkillData skill = null;
            foreach( Dictionary<int,SkillData> dict in m_Skills)
            {
                if (dict.ContainsKey(id))
                {
                    skill = dict[id];
                    dict.Remove(id);
                }                
            }            
            m_Skills[(int)newSkillState - 1].Add(id, skill);
        }

        /// <summary>
        /// The skill in whichever level holds it, or null.
        /// </summary>
        public SkillData GetSkill(int id)
        {
            foreach (Dictionary<int, SkillData> dict in m_Skills)
            {
                if (dict.ContainsKey(id))
                    return dict[id];
            }
            return null;
        }

        public String GetSkills(eSkillState skillstate)
        {
            String skillstring = "";
            bool first = true;
            // Entries are joined by | in dictionary enumeration order, e.g. 6:10:1000:0|7:5:0:2.
            // An empty level gives an empty string.
            foreach(KeyValuePair<int, SkillData> skill in m_Skills[(int)skillstate -1])
            {
                if (first == false)
                    skillstring += "|";
                else
                    first = false;

                skillstring += skill.Value.GetSendable();
            }
            return skillstring;
        }
    }    
}
