/*
 * Tracks whether this machine holds a valid unlock key. The constructor upper-cases the
 * fingerprint and loads any key saved in unlock.txt under the local ICC path. SetKey checks a new
 * key against the fingerprint, saves it to the file and raises UnlockedChanged. Loading goes
 * through the same check but does not rewrite the file. Every SetKey call, including the one made
 * from the constructor, fires the event, even though outside code cannot subscribe until
 * construction has finished.
 */
using System;
using System.IO;

namespace ClientPlatform
{
	public class Licensing
	{
	    /// <summary>
	    /// The path is computed once, when the class is first used, from the AppPaths value at that
	    /// moment.
	    /// </summary>
	    private static readonly string unlockKeyPath = Path.Combine(AppPaths.CurrentPaths.Local_ICC_Path, "unlock.txt");

		private readonly string localMachineFingerPrint;
		private string unlockKey = "";
		private bool _Unlocked;

		public event EventHandler UnlockedChanged;

		public Licensing(FingerPrint fingerPrint)
		{
			localMachineFingerPrint = fingerPrint.Value().ToUpper();
		    ReadKey();
		}

		public bool SetKey(string newKey)
		{
            return SetKey(newKey, true);
		}

        protected bool SetKey(string newKey, bool writeFile)
        {
            unlockKey = newKey;
            // A null key, which ReadLine returns for an empty file, counts as locked without
            // calling ValidateKeys.
            _Unlocked = unlockKey != null && ValidateKeys(localMachineFingerPrint, newKey);
            if (writeFile) WriteKey();

            OnUnlockedChanged();
            return _Unlocked;
        }

        public string MachineFingerPrint
        {
            get { return localMachineFingerPrint; }
        }

        public string UnlockKey
        {
            get { return unlockKey; }
        }

        /// <summary>
        /// Returns true if the supplied unlock key was valid
        /// </summary>
        public bool Unlocked
        {
            get { return _Unlocked; }
        }

	    private static bool ValidateKeys(string localFingerPrint, string unlockKey)
	    {
	        // Only the text before the first '-' is examined, and within it the piece after the
	        // first '#' if there is one. For example, 'AB#CDEF-123' yields 'CDEF', and 'CDEF-123'
	        // also yields 'CDEF'.
	        string[] unlockkeysplit = unlockKey.Split('-')[0].Split('#');
	        string fingerprintsplit;
            if (unlockkeysplit.Length > 1)
	        {
	            fingerprintsplit = unlockkeysplit[1];
	        }
	        else
	        {
	            fingerprintsplit = unlockkeysplit[0];
	        }

	        // If the selected piece is longer than 30 characters, the key is checked as a Base32
	        // signature. Each byte of the expected hash must match the decoded key starting at
	        // offset 8, and a decoded key too short to cover the whole hash fails.
	        if (fingerprintsplit.Length > 30)
	        {
	            byte[] correctHash = CalLicensing.GetLicenseHash(98, localFingerPrint, unlockKey);
	            byte[] keyLocalSiginature = CalLicensing.FromBase32(unlockKey);
	            CalLicensing.ToBase32(correctHash);
	            for(int i = 0; i <  correctHash.Length; i++)
	            {
                    if (keyLocalSiginature.Length <= i + 8) return false;
                    if (correctHash[i] != keyLocalSiginature[i + 8]) return false;
	            }
	            return true;
	        }
	        else
	        {
	            string corUnlockKey;
	            // Shorter keys are regenerated from the fingerprint and the selected piece, and
	            // the result must equal the supplied key exactly, including case. If generation
	            // fails, the key is treated as invalid.
	            if (!CalLicensing.g((localFingerPrint.ToUpper() + "#" + fingerprintsplit), 98, out corUnlockKey, false, DateTime.Now))
	                return false;

	            return (unlockKey == corUnlockKey);
	        }
	    }

        private void ReadKey()
        {
            if (File.Exists(unlockKeyPath))
            {
                using (FileStream ws = new FileStream(unlockKeyPath, FileMode.OpenOrCreate))
                {
                    using (StreamReader sw = new StreamReader(ws))
                    {
                        // Only the first line of the file is used as the key.
                        this.SetKey(sw.ReadLine(), false);
                        sw.Close();
                    }
                    ws.Close();
                }
            }
            else
            {
                // With no file present, the empty key is validated. An empty key splits into a
                // single empty piece of length zero, so it goes down the generated-key comparison
                // path.
                this.SetKey("", false);
            }
        }

	    private void WriteKey()
	    {
	        // OpenOrCreate writes from the start of the file without truncating it. Because
	        // ReadKey reads only the first line, the newly written line is what gets read back.
	        using (FileStream ws = new FileStream(unlockKeyPath, FileMode.OpenOrCreate)) {
	            using (StreamWriter sw = new StreamWriter(ws)) {
	                sw.WriteLine(unlockKey);
	                sw.Close();
	            }
	            ws.Close();
	        }
	    }

		private void OnUnlockedChanged()
		{
			// Copying the delegate first prevents a handler removed on another thread, between the
			// null check and the call, from leaving the field null at the moment it is invoked.
			var temp = UnlockedChanged;
			if (temp != null) temp(this, new EventArgs());
		}
	}
}
