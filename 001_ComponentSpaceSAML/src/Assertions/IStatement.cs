namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The IStatement interface marks the statements an assertion holds.
    /// </summary>
    public interface IStatement
    {
    }
}
