/*
 * Tests for InvokerPipe runs and for InvokePipeManager, which saves pipes to CONFIG_FILE and loads
 * them in a later instance. Loop pipes are started, restarted and stopped while the tests poll the
 * static Counter counts. Pipes that end with a WaitForInterop plugin run until the test raises
 * AfterExecuted. Saved and BinaryFormatter-copied pipes are compared with the originals through
 * Describe, which flattens an invoker tree into text. The tests delete or overwrite the
 * configuration file themselves, so they depend on running one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml.Serialization;
using BELNEZA.Plugin.Example;
using Xunit;

namespace BELNEZA.Plugin.Tests
{
    public class PipeTests
    {
        [Fact]
        public void Pipe_RunsOnceOrAsLoopUntilStoppedAndAgain()
        {
            // Executions is shared and static, so it is reset before counting. A pipe created with
            // false runs its invokers once and is no longer running when Invoke returns.
            Counter.Executions = 0;
            InvokerPipe once = new InvokerPipe(false);
            once.Add(Host.Invoker<Counter>());
            once.Invoke();
            Assert.Equal(1, Counter.Executions);
            Assert.False(once.IsRunning);

            // A loop pipe returns from Invoke while still running. Each round waits up to 5000 ms
            // for two more executions, restarts with a second Invoke, then stops.
            InvokerPipe loop = new InvokerPipe(true);
            loop.Add(Host.Invoker<Counter>());
            for (int run = 0; run < 2; ++run)
            {
                int before = Counter.Executions;
                loop.Invoke();
                Assert.True(loop.IsRunning);
                Assert.True(SpinWait.SpinUntil(() => Counter.Executions >= before + 2, 5000));
                loop.Invoke(); // 运行中再次调用：停止后重新运行
                Assert.True(loop.IsRunning);

                loop.Stop();
                Assert.False(loop.IsRunning);
                // The count must stay fixed for 50 ms after Stop, so no run is left going.
                // Repeating the round shows that a stopped loop pipe can start again.
                int stopped = Counter.Executions;
                Thread.Sleep(50);
                Assert.Equal(stopped, Counter.Executions);
            }
        }

        [Fact]
        public void Pipe_WhoseLastPluginWaitsForInterop_RunsUntilItRaisesAfterExecuted()
        {
            InvokerPipe pipe = new InvokerPipe(false);
            pipe.Add(Host.Invoker<CurveAverage>());
            pipe.Add(Host.Invoker<Waiter>());

            // With Waiter last, the single run stays open after Invoke until AfterExecuted is
            // raised.
            pipe.Invoke();
            Assert.True(pipe.IsRunning);

            Waiter.Current.DoAfterExecuted();
            Assert.False(pipe.IsRunning);
        }

        [Fact]
        public void PipeManager_ALaterStartLoadsNestedPipesAndRunsThemAlike()
        {
            // The file is deleted so the manager starts empty. The pipe's output is captured now
            // to compare with the loaded copy.
            File.Delete(InvokePipeManager.CONFIG_FILE);
            InvokePipeManager manager = new InvokePipeManager();
            InvokerPipe pipe = NestedPipe(false);
            string output = Host.Output(pipe.Invoke);

            // Adding the same pipe twice must still save one entry.
            manager.AddPipe(pipe);
            manager.AddPipe(pipe);
            manager.Save();

            // A new manager reads the file when constructed. The loaded pipe must match in tree,
            // sign GUID and name, output type System.Double and printed text.
            InvokePipeManager later = new InvokePipeManager();
            InvokerPipe loaded = Assert.Single(later.GetPipes());
            Assert.Same(loaded, later.GetPipe(pipe.ID));
            Assert.Equal(Describe(pipe), Describe(loaded));
            IntermediateDataSign sign = pipe.GetIntermediateSigns().Single(), loadedSign = loaded.GetIntermediateSigns().Single();
            Assert.Equal(new[] { sign.GUID, sign.Name }, new[] { loadedSign.GUID, loadedSign.Name });
            List<IInvokerOutputParam> outputs = new List<IInvokerOutputParam>();
            loaded.GetOutputInfos(outputs);
            Assert.Equal(typeof(double).FullName, outputs.Single().TypeName);
            Assert.Equal(output, Host.Output(loaded.Invoke));

            later.RemovePipe(loaded);
            later.Save();
            Assert.Empty(new InvokePipeManager().GetPipes());
        }

        [Fact]
        public void PipeManager_PipeWhosePluginIsNoLongerRegistered_LoadsFailsToInitAndIsSavedAgain()
        {
            File.Delete(InvokePipeManager.CONFIG_FILE);
            InvokePipeManager manager = new InvokePipeManager();
            InvokerPipe pipe = new InvokerPipe(false);
            pipe.Add(Host.Invoker<Counter>());
            manager.AddPipe(pipe);
            manager.Save();
            // After the save, Counter is dropped from the global registry, so the loaded invoker
            // can't create its plugin. Host.Info registers it again when next asked.
            PluginHelper.Instance.RemovePluginInfo(Host.Info<Counter>());

            InvokePipeManager later = new InvokePipeManager();
            InvokerPipe loaded = later.GetPipes().Single();
            Counter.Executions = 0;
            // The failed pipe logs 执行器实例化失败 and executes nothing, yet it still binary-copies,
            // saves, and loads again under the same ID.
            Assert.Contains("执行器实例化失败", Host.Output(loaded.Invoke));
            Assert.Equal(0, Counter.Executions);
            Copy(loaded);

            later.Save();
            Assert.Equal(pipe.ID, new InvokePipeManager().GetPipes().Single().ID);
            File.Delete(InvokePipeManager.CONFIG_FILE);
        }

        [Fact]
        public void PipeManager_FileThatCantBeRead_LogsAndLeavesAnEmptyList()
        {
            // Truncated XML makes loading fail: the constructor logs 解析管线管理配置文件失败 and leaves an
            // empty list instead of throwing.
            File.WriteAllText(InvokePipeManager.CONFIG_FILE, "<ArrayOfInvokerPipe><InvokerPipe");

            InvokePipeManager manager = null;
            string output = Host.Output(() => manager = new InvokePipeManager());

            Assert.Empty(manager.GetPipes());
            Assert.Contains("解析管线管理配置文件失败", output);
            File.Delete(InvokePipeManager.CONFIG_FILE);
        }
    
        [Fact]
        public void BinaryCopy_OfAPipeComesBackWholeAndRuns()
        {
            // The copy keeps RunAsLoop and the tree. Run as a loop, it is polled for up to 5000 ms
            // until the sign's result exists, then stopped.
            InvokerPipe pipe = NestedPipe(true);

            InvokerPipe copy = Copy(pipe);
            Assert.True(copy.RunAsLoop);
            Assert.Equal(Describe(pipe), Describe(copy));

            string guid = copy.GetIntermediateSigns().Single().GUID;
            string output = Host.Output(() =>
            {
                copy.Invoke();
                Assert.True(SpinWait.SpinUntil(() => null != copy.GetInvokerResult(guid), 5000));
                copy.Stop();
            });
            Assert.Contains("中间数据: 62.5", output);

            IntermediateDataSign sign = pipe.GetIntermediateSigns().Single();
            // Category is compared in its string form so that all fields fit one string array.
            IntermediateDataSign signCopy = Copy(sign);
            Assert.Equal(new[] { sign.GUID, sign.Name, sign.GroupName, sign.InvokerID, sign.Category.ToString() },
                new[] { signCopy.GUID, signCopy.Name, signCopy.GroupName, signCopy.InvokerID, signCopy.Category.ToString() });

            List<IInvokerOutputParam> outputs = new List<IInvokerOutputParam>();
            pipe.GetOutputInfos(outputs);
            ExecuteObjOutputParam param = (ExecuteObjOutputParam)outputs.Single();
            ExecuteObjOutputParam paramCopy = Copy(param);
            Assert.Equal(new[] { param.RegistID, param.OriginID, param.InvokerID, param.InvokerName, param.Name, param.TypeName },
                new[] { paramCopy.RegistID, paramCopy.OriginID, paramCopy.InvokerID, paramCopy.InvokerName, paramCopy.Name, paramCopy.TypeName });

            // 一组数据标识经XML往返
            XmlSerializer xml = new XmlSerializer(typeof(List<IntermediateDataSign>));
            // Both entries share one GUID, and both come back, so the list keeps duplicates.
            StringWriter signsXml = new StringWriter();
            xml.Serialize(signsXml, new List<IntermediateDataSign> { sign, signCopy });
            List<IntermediateDataSign> signsBack = (List<IntermediateDataSign>)xml.Deserialize(new StringReader(signsXml.ToString()));
            Assert.Equal(new[] { sign.GUID, sign.GUID }, signsBack.Select(p => p.GUID));
        }

        /// <summary>
        /// 管线：[组合[曲线平均值], 打印中间数据]
        /// </summary>
        private static InvokerPipe NestedPipe(bool runAsLoop)
        {
            InvokerPipe pipe = new InvokerPipe(runAsLoop) { Name = "管线" };
            CompositeInvoker nested = new CompositeInvoker { Name = "组合" };
            // The composite is nested before its child is added, and the pipe still sees that
            // child's sign.
            pipe.Add(nested);
            nested.Add(Host.Invoker<CurveAverage>());
            pipe.Add(Host.Invoker<PrintIntermediate>());
            return pipe;
        }

        /// <summary>
        /// 调用器树：类型、ID、名称、插件ID
        /// </summary>
        private static string Describe(IInvokeObj invoker)
        {
            // A non-PluginInvoker gives null for the plugin ID, which string.Join writes as empty.
            // Composites add their children in brackets by recursion, so two trees match only if
            // every level matches.
            string text = string.Join(" ", invoker.GetType().Name, invoker.ID, invoker.Name, (invoker as PluginInvoker)?.Info.ID);
            if (invoker is CompositeInvoker composite)
                text += " [" + string.Join(", ", composite.GetInvokers().Select(Describe)) + "]";
            return text;
        }

        private static T Copy<T>(T obj)
        {
            // The stream is rewound to 0 so Deserialize reads from the start. BinaryFormatter
            // throws if any object in the graph isn't serializable.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
