/*
 * Carries an error state and an accumulated message that the data-object methods return instead of
 * throwing.
 */
namespace SynoRo.DataObj
{
    public class ErrorInfo
    {
        public enum ErrorStateEnum
        {
            UnRecoverableError = -1,
            NoError = 0,
            RecoverableError = 1,
            AlreadyInState = 2,
            NotAllowedInThisState = 3,
            Invalid_DO_OpenMode = 4,
            Invalid_Gkey_Value = 5,
            RecordIsAlreadyLocked = 6,
            Invalid_Property_Value = 7,
            Invalid_AccessLevel = 8,
            RecodrNotFoundInDataBase = 9,
            HasChildRecord = 10
        }

        private string p_ErrorString = "";
        public string GetErrorString
        {
            get
            {
                return p_ErrorString;
            }
        }


        /// <summary>
        /// Not initialised, so it takes the default value 0, which is NoError. A freshly created
        /// ErrorInfo therefore reports success.
        /// </summary>
        private ErrorStateEnum p_ErrorState;
        public ErrorStateEnum GetErrorState
        {
            get
            {
                return p_ErrorState;
            }
        }
        /// <summary>
        /// Write-only, paired with the read-only GetErrorState.
        /// </summary>
        public ErrorStateEnum SetErrorState
        {
            set
            {
                p_ErrorState = value;
            }
        }


        /// <summary>
        /// Appends with no separator, so "A" then "B" gives "AB". A null argument is ignored.
        /// </summary>
        public void AddErrorString(string ErrStr_1)
        {
            if (ErrStr_1 == null)
                return;

            p_ErrorString += ErrStr_1;
            return;
        }
    }
}
