/*
 * Console entry point that reads one path from the command line and runs tests through a
 * TestRunner. EjecutaTestDesdefichero subscribes progreso to the runner's OnProgress event, so
 * each progress event prints its sender and message. It then hands the path to InitTests together
 * with the no-op OnTestCallbacks. EjecutaTest builds a fixed chain of ABA_Test objects in code
 * instead, with each test added to the previous one's DependentTests. It runs InitTests on the
 * last link and prints a summary line for the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABA_ParallelDependentTest;
using System.Security.Permissions;
namespace Consola
{
    class Program
    {
        /// <summary>
        /// Passed to both InitTests overloads as the per-test callback. It ignores the object it
        /// receives, so callers get results only through OnProgress output and the ABA_Test objects
        /// themselves.
        /// </summary>
        public static void OnTestCallbacks(object obj)
        {
            
        }

        static void Main(string[] args)
        {
            // Anything other than exactly one argument prints the usage line and exits without
            // touching TestRunner. Both zero and two or more arguments take this path.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage Mode: RunTest <<path>>");
                return;
            }
            EjecutaTestDesdefichero(args[0]);
        }

        public static void progreso(object t, MyEventArgs m)
        {
            // The text comes from the nested m member of the event args, printed as sender, then
            // an arrow, then message.
            Console.WriteLine(m.m.sender + "->" + m.m.message);
        }
       public  static void EjecutaTestDesdefichero(String path)
        {
            var t = new TestRunner();
            // The handler is attached before InitTests so that progress raised during the run
            // reaches the console.
            t.OnProgress += new MyEventHandler(progreso);
            List<ABA_Test> tests = null;
            // tests starts null and is passed by ref, so InitTests can assign it. The method does
            // not read the list afterwards.
            t.InitTests(path, ref tests, OnTestCallbacks, "");
        }
        
        private static void imprimeResultado(ABA_Test t)
        {
            // Placeholders 0 to 4 map in order to error status, elapsed seconds, test name, source
            // row count and destination row count.
            Console.WriteLine(string.Format("Resultado de la ejecución {0} en {1} sg para {2} con {3} filas en origen y {4} filas en destino", t.CurrentErrorStatus, t.ExpendedTimeseconds, t.TestName, t.SourceRows, t.DestinationRows));
            
        }

        private static void EjecutaTest()
        {
            var t = new TestRunner();

            // Each ABA_Test is built with the runner t, tying it to the same runner that later
            // executes the chain.
            var sumarioSuite = new ABA_Test(t);
            sumarioSuite.Source = "data source=localhost;initial catalog=ABA2017_HLP;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            sumarioSuite.Destination = "Data Source=olapserver.example\\tab;Initial Catalog=TabularProject9;Provider=MSOLAP.7;Integrated Security=SSPI;";
            sumarioSuite.SourceScript = @"select CustomerID,cast(Sum(LineTotal) as numeric(10,2)) Total from bi.SalesOrderDetail sd inner join bi.SalesOrderHeader sh
                                                                    on sd.pkSalesOrderID=sh.pkSalesOrderID
                                                                    where customerid not between 11560 and 11565
                                                                    group by customerid order by 1";
            sumarioSuite.DestinationScript = @"select {[Measures].[Sum of InternetSalesAmount]} on 0,
                                                                    [Customer].[CustomerKey].[CustomerKey].members on 1
                                                                    from [Model]";
            sumarioSuite.MaxDifferences = 1000;
            sumarioSuite.TestName = "Test Principal";
            sumarioSuite.ImplementationStates = ImplementationStatusTypes.Empezada;
            sumarioSuite.OnSuccess = OnSuccessExecutionAction.Contunue_to_Next_Test;
            sumarioSuite.OnError = OnErrorExecutionAction.Stop_Suite_dispose;
            // ToleranceMatrix is a single comma-separated string, here the two values 0 and 0.01.
            sumarioSuite.ToleranceMatrix = "0,0.01";




            // These assignments replace the Source, Destination, scripts, ImplementationStates and
            // TestName set above. MaxDifferences, OnSuccess, OnError and ToleranceMatrix keep
            // their earlier values.
            sumarioSuite.Source = "data source=localhost;initial catalog=ABA2017_HLP;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            sumarioSuite.Destination = "data source=localhost;initial catalog=ABA2017_STG;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            sumarioSuite.SourceScript = @"SELECT top 100 * FROM bi.SalesOrderHeader";
            sumarioSuite.DestinationScript = @"SELECT top 100 * FROM stg.SalesOrderHeader";
            sumarioSuite.CommandTimeOut = 0;
            sumarioSuite.ImplementationStates = ImplementationStatusTypes.Empezada;
            sumarioSuite.TestName = "test principal";
            // Only sumarioSuite gets a new list here. The Add calls on ttest2 and ttest3 below use
            // DependentTests as they come from the ABA_Test constructor.
            sumarioSuite.DependentTests = new List<ABA_Test>();
            var ttest2 = new ABA_Test(t);
            ttest2.Source = "data source=localhost;initial catalog=ABA2017_HLP;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            ttest2.Destination = "data source=localhost;initial catalog=ABA2017_STG;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            ttest2.SourceScript = @"SELECT  * FROM bi.SalesOrderHeader";
            ttest2.DestinationScript = @"SELECT * FROM stg.SalesOrderHeader";
            ttest2.CommandTimeOut = 1000;
            ttest2.TestName = "Sales order";
            ttest2.OnSuccess = OnSuccessExecutionAction.Contunue_to_Next_Test;
            ttest2.OnError = OnErrorExecutionAction.Stop_Suite_dispose;
            ttest2.ImplementationStates = ImplementationStatusTypes.Empezada;
            // The resulting chain is sumarioSuite to ttest2 to ttest3 to ttest4, each added as the
            // single dependent of the one before.
            sumarioSuite.DependentTests.Add(ttest2);

            var ttest3 = new ABA_Test(t);
            ttest3.ImplementationStates = ImplementationStatusTypes.Empezada;
            ttest3.Source = "data source=localhost;initial catalog=ABA2017_HLP;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            ttest3.Destination = "data source=localhost;initial catalog=ABA2017_STG;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            ttest3.SourceScript = @"SELECT pkSalesOrderDetailId FROM bi.SalesOrderDetail order by 1";
            ttest3.DestinationScript = @"SELECT  pkSalesOrderDetailId FROM stg.SalesOrderDetail order by 1;";
            ttest3.TestName = "SalesOrderDetail";
            ttest3.CommandTimeOut = 1000;
            ttest3.OnSuccess = OnSuccessExecutionAction.Contunue_to_Next_Test;
            ttest3.OnError = OnErrorExecutionAction.Stop_Suite_dispose;
            ttest2.DependentTests.Add(ttest3);
            var ttest4 = new ABA_Test(t);
            ttest4.ImplementationStates = ImplementationStatusTypes.Empezada;
            ttest4.Source = "data source=localhost;initial catalog=ABA2017_HLP;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            ttest4.Destination = "data source=localhost;initial catalog=ABA2017_STG;provider=SQLNCLI11.1;integrated security=SSPI;auto translate=False;";
            ttest4.TestName = "bi.Customer";
            // The $desde$ and $hasta$ markers in both scripts match the Name values of the two
            // variables added below.
            ttest4.SourceScript = "SELECT pkCustomerid,AccountNumber FROM bi.Customer where pkCustomerid between $desde$ and $hasta$ order by 1,2";
            ttest4.DestinationScript = "SELECT pkCustomerid,AccountNumber FROM stg.Customer where pkCustomerid between $desde$ and $hasta$ order by 1,2;";
            ttest4.CommandTimeOut = 1000;
            ttest3.DependentTests.Add(ttest4);
            // Each variable is added to both SourceVariables and DestinationVariables, so both
            // queries get the same range, 10000 to 20000.
            var dv = new ABA_Test_Variables();
            dv.Name = "desde";
            dv.Value = "10000";
            ttest4.SourceVariables.Add(dv);
            ttest4.DestinationVariables.Add(dv);
            // dv is reassigned to a new instance for the second variable rather than reusing the
            // first object.
            dv = new ABA_Test_Variables();
            dv.Name = "hasta";
            dv.Value = "20000";
            ttest4.SourceVariables.Add(dv);
            ttest4.DestinationVariables.Add(dv);
            DateTime inicio = DateTime.Now;
            Console.WriteLine("comenzando");
            // The run starts from ttest4, the last link of the chain, using the InitTests overload
            // that takes a test instead of a path.
            t.InitTests(ttest4, OnTestCallbacks);
            // Prints the start time captured before the run and the time after InitTests returns.
            Console.WriteLine(string.Format("finalizado {0} -> {1}", inicio, DateTime.Now));
            // The summary reads the fields of sumarioSuite, the head of the chain, not ttest4.
            imprimeResultado(sumarioSuite);
            // Blocks until a key is pressed, so the console output stays visible.
            Console.ReadKey();
        }

    }
}
