namespace EasySign
{
    /// <summary>
    /// Runs the verification on the form's own thread (FVerify: this.Invoke(new VerifyDelegate(Verify))).
    /// </summary>
    public delegate void VerifyDelegate();
}
