// Parses a Sassy patch file: prints each syntax error as line:column and message to stderr and
// exits 1, or prints the tree as an indented outline of its context names.
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using SassyPatchGrammar;

var errors = new ErrorPrinter();
var lexer = new sassy_lexer(CharStreams.fromPath(args[0]));
var parser = new sassy_parser(new CommonTokenStream(lexer));
// Dropping the default console listeners makes the shared ErrorPrinter the only reporter, so each
// error is printed once and counted.
lexer.RemoveErrorListeners();
lexer.AddErrorListener(errors);
parser.RemoveErrorListeners();
parser.AddErrorListener(errors);
// patch is the start rule; the tree is still built when errors occur, but the outline is skipped
// if any were counted.
var tree = parser.patch();
if (errors.Count > 0) return 1;
ParseTreeWalker.Default.Walk(new OutlineListener(), tree);
return 0;

/// <summary>
/// Both interfaces are implemented because the lexer reports errors with int symbols and the parser
/// with tokens.
/// </summary>
class ErrorPrinter : IAntlrErrorListener<int>, IAntlrErrorListener<IToken>
{
    public int Count;

    public void SyntaxError(TextWriter output, IRecognizer recognizer, int offendingSymbol, int line, int charPositionInLine, string msg, RecognitionException e) =>
        Print(line, charPositionInLine, msg);

    public void SyntaxError(TextWriter output, IRecognizer recognizer, IToken offendingSymbol, int line, int charPositionInLine, string msg, RecognitionException e) =>
        Print(line, charPositionInLine, msg);

    private void Print(int line, int column, string msg)
    {
        Count++;
        Console.Error.WriteLine($"{line}:{column} {msg}");
    }
}

class OutlineListener : sassy_parserBaseListener
{
    private int depth;

    public override void EnterEveryRule(ParserRuleContext context)
    {
        string name = context.GetType().Name;
        // Indents two spaces per open rule and strips the Context suffix; a
        // Local_variable_referenceContext at depth 2 prints "    local_variable_reference".
        // ExitEveryRule undoes the increment.
        Console.WriteLine(new string(' ', 2 * depth++) + name[..^"Context".Length].ToLowerInvariant());
    }

    public override void ExitEveryRule(ParserRuleContext context) => depth--;
}
