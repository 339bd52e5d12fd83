/*
 * Holds the sound setting, on by default, and stores it as a JSON object with a single key.
 */
using SimpleJSON;
using UnityEngine;
namespace game.model
{
    // ------------------------------------------------------------------------
    public class Setting
    {
        private const string SOUND = "SOUND";

        #region sound flag
        public bool soundFlag;
        #endregion

        public Setting()
        {
            soundFlag = true;
        }
        public void loadSave(JSONNode save)
        {
            // A save without the key loads as false, turning sound off instead of keeping the
            // default.
            soundFlag = save[SOUND].AsBool;
        }

        // ------------------------------------------------------------------------
        public JSONNode toSave()
        {
            JSONNode result = new JSONClass();
            result[SOUND] = new JSONData(soundFlag);
            return result;
        }

    }
}
