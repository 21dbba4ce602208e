namespace AbLiteRegistration
{
    /// <summary>
    /// The user's data shared by the vendor's programs; abid is the id of this installation.
    /// </summary>
    public class AbUserInfo
    {
        public string email;
        public string abid;
        public string firstName;
        public string lastName;
    }
}
