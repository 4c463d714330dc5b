/*
 * Tests for plugin invokers. Each test builds a HostInvoker from a registered PluginInfo, adds it
 * to an InvokerPipe, runs it, and reads back through the pipe what the plugin recorded, mostly
 * CurveAverage's average of 62.5 stored under its intermediate sign's GUID. The tests cover
 * swapping the plugin behind an invoker, settings written by DoSetting, intermediate data passed
 * on to a reader, and ordering, waiting and Init failure in CompositeInvoker.
 */
using System.IO;
using System.Linq;
using BELNEZA.Plugin.Example;
using BELNEZA.Utility.Path;
using Xunit;

namespace BELNEZA.Plugin.Tests
{
    public class InvokerTests
    {
        [Fact]
        public void PluginInvoker_CreatesBindsRunsStopsAndChangesPlugin()
        {
            InvokerPipe pipe = new InvokerPipe(false);
            HostInvoker invoker = Host.Invoker<CurveAverage>();
            pipe.Add(invoker);

            Assert.True(invoker.Init());
            invoker.Invoke();

            // 插件通过调用器读取宿主井的GR曲线，登记平均值
            Assert.Equal(62.5, pipe.GetInvokerResult(pipe.GetIntermediateSigns().Single().GUID));

            // Stops is a static that Waiter shares, so it is reset first. After ChangePlugin the
            // invoker takes the new plugin's name and the pipe drops the old plugin's intermediate
            // sign. Stop after Init is expected to reach the new Counter exactly once.
            Counter.Stops = 0;
            invoker.ChangePlugin(Host.Info<Counter>());
            Assert.Equal("计数", invoker.Name);
            Assert.Empty(pipe.GetIntermediateSigns());
            Assert.True(invoker.Init());
            invoker.Stop();
            Assert.Equal(1, Counter.Stops);
        }

        [Fact]
        public void PluginInvoker_DoSettingFolderIsLoadedByTheNextPluginCreated()
        {
            InvokerPipe pipe = new InvokerPipe(false);
            HostInvoker invoker = Host.Invoker<CurveAverage>();
            pipe.Add(invoker);

            // The settings folder is Config\Plugins\<invoker ID>\ under the program folder, and
            // CurveAverage saves its curve name there in curve.txt.
            invoker.DoSetting();
            string settings = Path.Combine(CommonPath.ModulePath() + $@"Config\Plugins\{invoker.ID}\", "curve.txt");
            Assert.Equal("GR", File.ReadAllText(settings));

            // Reloading the same PluginInfo gives a new instance that reads DEN, so the average
            // becomes 2.5, compared to six decimal places.
            File.WriteAllText(settings, "DEN");
            invoker.ChangePlugin(invoker.Info);
            pipe.Invoke();

            Assert.Equal(2.5, (double)pipe.GetInvokerResult(pipe.GetIntermediateSigns().Single().GUID), 6);
        }

        [Fact]
        public void Pipe_PassesIntermediateDataAndTellsTheReaderOfUpdates()
        {
            InvokerPipe pipe = new InvokerPipe(false);
            HostInvoker producer = Host.Invoker<CurveAverage>();
            pipe.Add(producer);
            pipe.Add(Host.Invoker<PrintIntermediate>());

            // Only the producer declares a sign; it carries the producer's ID and sits at output
            // position 0.
            IntermediateDataSign sign = Assert.Single(pipe.GetIntermediateSigns());
            Assert.Equal(producer.ID, sign.InvokerID);
            Assert.Equal(0, pipe.GetInvokerOutputParamPos(producer.ID, sign.GUID));

            // The update notice is expected from the second run of the same pipe on, not from the
            // first.
            string first = Host.Output(pipe.Invoke);
            Assert.Contains("中间数据: 62.5", first);
            Assert.DoesNotContain("中间数据已更新", first);

            Assert.Contains("中间数据已更新", Host.Output(pipe.Invoke));
        }

        [Fact]
        public void Composite_RunsInOrderAfterInsertReplaceAndRemove()
        {
            InvokerPipe pipe = new InvokerPipe(false);
            HostInvoker consumer = Host.Invoker<PrintIntermediate>();
            HostInvoker producer = Host.Invoker<CurveAverage>();
            pipe.Add(consumer);
            // Insert at index 0 puts the producer ahead of the consumer that was added first, so
            // the consumer sees 62.5.
            pipe.Insert(0, producer);
            Assert.Equal(new IInvokeObj[] { producer, consumer }, pipe.GetInvokers());
            Assert.Contains("中间数据: 62.5", Host.Output(pipe.Invoke));

            HostInvoker replacement = Host.Invoker<CurveAverage>();
            pipe.Replace(producer, replacement);
            Assert.Contains("中间数据: 62.5", Host.Output(pipe.Invoke));

            // 移除后不再收到数据更新
            pipe.Remove(consumer);
            Assert.Equal(new IInvokeObj[] { replacement }, pipe.GetInvokers());
            Assert.DoesNotContain("中间数据", Host.Output(pipe.Invoke));
        }

        [Fact]
        public void Composite_WaitForInteropPluginHoldsBackTheNextUntilAfterExecuted()
        {
            InvokerPipe pipe = new InvokerPipe(false);
            pipe.Add(Host.Invoker<Waiter>());
            pipe.Add(Host.Invoker<CurveAverage>());
            string guid = pipe.GetIntermediateSigns().Single().GUID;

            // WaitForInterop holds back CurveAverage, so no result exists yet. Raising
            // AfterExecuted lets the run finish before DoAfterExecuted returns.
            pipe.Invoke();
            Assert.Null(pipe.GetInvokerResult(guid));

            Waiter.Current.DoAfterExecuted();
            Assert.Equal(62.5, pipe.GetInvokerResult(guid));
        }

        [Fact]
        public void Composite_IsAsyncRunsAllWithoutWaiting()
        {
            InvokerPipe pipe = new InvokerPipe(false);
            // With IsAsync nothing waits for Waiter. The sign of an invoker added to a nested
            // composite is still found through the pipe.
            CompositeInvoker composite = new CompositeInvoker { IsAsync = true };
            pipe.Add(composite);
            composite.Add(Host.Invoker<Waiter>());
            composite.Add(Host.Invoker<CurveAverage>());

            pipe.Invoke();

            Assert.Equal(62.5, pipe.GetInvokerResult(pipe.GetIntermediateSigns().Single().GUID));
        }

        [Fact]
        public void Composite_InitFailsWhenAnyInvokerFails()
        {
            CompositeInvoker composite = new CompositeInvoker();
            composite.Add(Host.Invoker<CurveAverage>());
            Assert.True(composite.Init());

            // This ReflectType names no loadable type, so one failing child makes the composite's
            // Init return false.
            composite.Add(new HostInvoker(new PluginInfo { ID = "missing", Name = "缺失", ReflectType = "No.Such.Plugin, Nowhere" }));
            Assert.False(composite.Init());
        }
    }
}
