// The computers that share a licence. Withheld: the key of the seat list is not part of this
// project, so Encrypt and Decrypt leave the list as it is.
using System;
using System.Collections.Generic;

namespace ALibrary.Code
{
    [Serializable]
    public class LCS
    {
        [Serializable]
        public class Computer
        {
            public string Name = "";
            public string Data = "";
        }

        private List<Computer> _List = new List<Computer>();

        /// <summary>
        /// This computer's entry, or null.
        /// </summary>
        public Computer Me { get { return Find(GetMyComputerName()); } }

        public string GetMyComputerName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// This computer with a new id, in place of its old entry.
        /// </summary>
        public void AddMySelf()
        {
            Delete(GetMyComputerName());
            Add(GetMyComputerName(), "");
        }

        public void Delete(string AName)
        {
            _List.RemoveAll(c => c.Name == AName);
        }

        /// <summary>
        /// Adds the computers of AOther that this list lacks; when this computer has no entry, adds it
        /// with ASerialId, or a new id when that is "".
        /// </summary>
        public void Merge(LCS AOther, string ASerialId)
        {
            foreach (Computer c in AOther._List.ToArray())
            {
                if (Find(c.Name) == null)
                    _List.Add(c);
            }
            if (Me == null)
                Add(GetMyComputerName(), ASerialId);
        }

        public void Encrypt()
        {
        }

        public void Decrypt()
        {
        }

        private Computer Find(string AName)
        {
            return _List.Find(c => c.Name == AName);
        }

        private void Add(string AName, string AId)
        {
            if (AId == "")
                AId = Guid.NewGuid().ToString("N");
            _List.Add(new Computer { Name = AName, Data = AId });
        }
    }
}
