/*
 * Checks the generated sassy grammar. A sample with every form must parse cleanly and reach every
 * Enter listener method and every visitor method. Operators must nest with the expected precedence
 * and associativity, and a syntax error must be reported with its line. Parser builds a parser
 * over a string and collects its errors into a list, while Recorder, built through DispatchProxy,
 * stands in for listeners and visitors.
 */
using System.Reflection;
using Antlr4.Runtime;
using Antlr4.Runtime.Tree;
using SassyPatchGrammar;
using Xunit;

namespace SassyPatchGrammar.Tests;

public class GrammarTests
{
    /// <summary>
    /// Without a list the errors go into a throwaway one, so only tests that pass a list can
    /// inspect them.
    /// </summary>
    private static sassy_parser Parser(string source, List<(int Line, string Message)>? errors = null)
    {
        var parser = new sassy_parser(new CommonTokenStream(new sassy_lexer(new AntlrInputStream(source))));
        parser.RemoveErrorListeners();
        parser.AddErrorListener(new ErrorRecorder(errors ?? new List<(int, string)>()));
        return parser;
    }

    /// <summary>
    /// every_form.patch is read from the test output folder; asserting no errors first means later
    /// failures point at dispatch rather than parsing.
    /// </summary>
    private static sassy_parser.PatchContext EveryForm()
    {
        var errors = new List<(int, string)>();
        var tree = Parser(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "every_form.patch")), errors).patch();
        Assert.Empty(errors);
        return tree;
    }

    [Fact]
    public void ListenerHearsEveryContextOfTheSample()
    {
        // The proxy implements the interface by routing every call to Recorder.Invoke, so the walk
        // records each method name it triggers.
        var listener = DispatchProxy.Create<Isassy_parserListener, Recorder>();
        ParseTreeWalker.Default.Walk(listener, EveryForm());
        // GetMethods on an interface lists only the methods that interface declares itself, so
        // inherited ones such as EnterEveryRule are not required. Extra calls do not fail the
        // test, but any Enter method the sample never triggered does.
        var expected = typeof(Isassy_parserListener).GetMethods().Select(m => m.Name).Where(n => n.StartsWith("Enter"));
        // The proxy is typed as the interface; casting through object lets it be cast to its
        // Recorder class.
        Assert.Empty(expected.Except(((Recorder)(object)listener).Called));
    }

    [Fact]
    public void AcceptReachesTheVisitMethodOfItsOwnContext()
    {
        var visitor = DispatchProxy.Create<Isassy_parserVisitor<string>, Recorder>();
        var reached = new HashSet<string>();
        // Walks the tree depth-first with an explicit stack; terminal nodes fail the
        // ParserRuleContext test and are skipped.
        var contexts = new Stack<IParseTree>(new[] { EveryForm() });
        while (contexts.Count > 0)
        {
            var node = contexts.Pop();
            if (node is not ParserRuleContext context) continue;
            // Accept must call the visit method of the context's own type, and Recorder answers
            // with that name; for example an AdditionContext must give "VisitAddition".
            string visited = context.Accept(visitor);
            Assert.Equal("Visit" + context.GetType().Name[..^"Context".Length], visited);
            reached.Add(visited);
            for (int i = 0; i < context.ChildCount; i++) contexts.Push(context.GetChild(i));
        }
        // Every visit method declared on the visitor interface must be reached by some context in
        // the sample.
        var expected = typeof(Isassy_parserVisitor<string>).GetMethods().Select(m => m.Name);
        Assert.Empty(expected.Except(reached));
    }

    [Theory]
    [InlineData("1 + 2 * 3", typeof(sassy_parser.AdditionContext), typeof(sassy_parser.MultiplicationContext))]
    [InlineData("a or b and c", typeof(sassy_parser.OrContext), typeof(sassy_parser.AndContext))]
    [InlineData("a == b < c", typeof(sassy_parser.Equal_toContext), typeof(sassy_parser.Lesser_thanContext))]
    [InlineData("a and b != c", typeof(sassy_parser.AndContext), typeof(sassy_parser.Not_equal_toContext))]
    [InlineData("a - b + c", typeof(sassy_parser.AdditionContext), typeof(sassy_parser.Local_variable_referenceContext))]
    [InlineData("a / b * c", typeof(sassy_parser.MultiplicationContext), typeof(sassy_parser.Local_variable_referenceContext))]
    [InlineData("a % b * c", typeof(sassy_parser.MultiplicationContext), typeof(sassy_parser.Local_variable_referenceContext))]
    [InlineData("a + b - c", typeof(sassy_parser.SubtractionContext), typeof(sassy_parser.Local_variable_referenceContext))]
    [InlineData("a >= b < c", typeof(sassy_parser.Lesser_thanContext), typeof(sassy_parser.Local_variable_referenceContext))]
    [InlineData("a != b == c", typeof(sassy_parser.Equal_toContext), typeof(sassy_parser.Local_variable_referenceContext))]
    [InlineData("a < b - c", typeof(sassy_parser.Lesser_thanContext), typeof(sassy_parser.SubtractionContext))]
    [InlineData("a - -b[0]", typeof(sassy_parser.SubtractionContext), typeof(sassy_parser.NegativeContext))]
    [InlineData("a if b else c or d", typeof(sassy_parser.TernaryContext), typeof(sassy_parser.OrContext))]
    public void OperatorsBindAsUsual(string source, Type root, Type right)
    {
        // The root is the looser or later operator and its last child is the right operand. For
        // example "1 + 2 * 3" gives AdditionContext with a MultiplicationContext on the right,
        // while "a - b + c" gives AdditionContext with plain c on the right, showing left
        // associativity.
        var tree = Parser(source).expression();
        Assert.IsType(root, tree);
        Assert.IsType(right, tree.GetChild(tree.ChildCount - 1));
    }

    [Fact]
    public void PostfixBindsTighterThanUnary()
    {
        // The negation's second child must be the index, whose first child is the member call, so
        // call and index apply before the minus.
        var tree = Parser("-a:f()[0]").expression();
        var operand = Assert.IsType<sassy_parser.NegativeContext>(tree).GetChild(1);
        Assert.IsType<sassy_parser.Member_callContext>(Assert.IsType<sassy_parser.IndexorContext>(operand).GetChild(0));
    }

    [Fact]
    public void SyntaxErrorIsReportedWithItsLine()
    {
        var errors = new List<(int Line, string Message)>();
        // The missing operand after * is on the third line, and exactly one error must be reported
        // for it.
        Parser("$a: 1;\n.Part {\n  mass: 2 * ;\n}\n", errors).patch();
        Assert.Equal(3, Assert.Single(errors).Line);
    }

    // Stands in for a listener or visitor that overrides every method: records each call and answers with its name.
    public class Recorder : DispatchProxy
    {
        /// <summary>
        /// A set, so a method called many times is recorded once.
        /// </summary>
        public readonly HashSet<string> Called = new();

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            Called.Add(targetMethod!.Name);
            // Returning the name answers visitor calls typed string; listener methods return
            // nothing, so the value is dropped there.
            return targetMethod.Name;
        }
    }

    private class ErrorRecorder(List<(int, string)> errors) : BaseErrorListener
    {
        /// <summary>
        /// Only line and message are kept, and only parser errors arrive here, since Parser changes
        /// the parser's listeners alone.
        /// </summary>
        public override void SyntaxError(TextWriter output, IRecognizer recognizer, IToken offendingSymbol, int line, int charPositionInLine, string msg, RecognitionException e) =>
            errors.Add((line, msg));
    }
}
