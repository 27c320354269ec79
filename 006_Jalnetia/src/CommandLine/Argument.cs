/*
 * Turns a raw argument array into Argument records, one per element and in the same order.
 * Elements that look like switches become a name plus parameters, and any other element becomes an
 * unnamed parameter.
 */
namespace Jalnetia.CommandLine
{
    /// <summary>
    /// A name val combo for command line arguments
    /// </summary>
    public sealed class Argument
    {
        public string Name;

        /// <summary>
        /// Parameters to the argument
        /// </summary>
        public string Parameters;

        public override string ToString()
        {
            return string.Format("Argument({0}:{1})", this.Name, this.Parameters);
        }
    }

    public sealed class ArgumentParser
    {
        private ArgumentParser()
        {
        }

        public static System.Collections.Generic.List<Argument> ParseArguments(string[] args)
        {
            // A leading "--", "-" or "/" starts a switch; the name runs up to the first colon, and
            // everything after that colon is the parameter text. For example, "--out:a:b" gives
            // Name "out" and Parameters "a:b", while "/v" gives Name "v" and Parameters "".
            System.Text.RegularExpressions.Regex re =
                new System.Text.RegularExpressions.Regex(@"^(?:--|-|/)(?<1>[^:]*)(?::(?<2>.*))?$");

            System.Collections.Generic.List<Argument> argList = new System.Collections.Generic.List<Argument>();

            for (int i = 0; i < args.Length; ++i)
            {
                System.Text.RegularExpressions.Match m = re.Match(args[i]);
                if (m.Success)
                {
                    Argument arg = new Argument();
                    arg.Name = m.Groups[1].Value;
                    arg.Parameters = m.Groups[2].Value;
                    argList.Add(arg);
                }
                else
                {
                    Argument arg = new Argument();
                    arg.Parameters = args[i];
                    argList.Add(arg);
                }
            }

            return argList;
        }
    }
}
