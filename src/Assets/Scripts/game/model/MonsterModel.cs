/*
 * One army stack: a monster type id and its count, with the type's asset looked up through Army on
 * every read.
 */
using SimpleJSON;

namespace game.model
{
    public class MonsterModel
    {
        public string type;
        public int num;

        public MonsterModel() {}

        public JSONNode asset {
            get {
                return Army.GetMonsterAsset(type);
            }
        }
    }
}
