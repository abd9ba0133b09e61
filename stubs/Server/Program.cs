// Stand-in for the company's SOAP web service (see README).
public static class Program
{
    public static void Main(string[] args) { }
}
