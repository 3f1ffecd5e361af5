using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;

namespace Ralmetra.Tests.Parts.IoC;

[TestFixture]
public class ContainerTests
{
    public interface IService { }

    public class Service : IService { }

    public class Consumer : IService
    {
        public Consumer(IService dependency, string label, int count = 1)
        {
            Dependency = dependency;
            Label = label;
            Count = count;
        }

        public Consumer(IService dependency) : this(dependency, "none") { }

        public IService Dependency { get; }
        public string Label { get; }
        public int Count { get; }
    }

    public class Holder
    {
        public Holder(IContainer container) => Container = container;

        public IContainer Container { get; }
    }

    private DryIocAdapter _container;

    [SetUp]
    public void SetUp() => _container = new DryIocAdapter();

    [TearDown]
    public void TearDown() => _container.Dispose();

    [Test]
    public void Singleton_ResolvesOneInstance_TransientNewOnes()
    {
        _container.RegisterAsSingleton<IService, Service>();
        Assert.AreSame(_container.Resolve<IService>(), _container.Resolve<IService>());

        _container.RegisterType<IService, Service>();
        Assert.AreNotSame(_container.Resolve<IService>(), _container.Resolve<IService>());
    }

    [Test]
    public void NamedAndFactoryRegistrations_Resolve()
    {
        var plain = new Service();
        var named = new Service();
        _container.RegisterType<IService>(() => plain);
        _container.RegisterType<IService>(() => named, "named");

        Assert.AreSame(plain, _container.Resolve<IService>());
        Assert.AreSame(named, _container.Resolve<IService>("named"));
        CollectionAssert.AreEquivalent(new[] { plain, named }, _container.ResolveAll<IService>());
    }

    [Test]
    public void ConstructorParameter_ReachesConstructor_AndDependenciesAreWired()
    {
        var dependency = new Service();
        _container.RegisterConstant<IService>(dependency);
        _container.RegisterType<Consumer, Consumer>(new ConstructorParameter(typeof(string), "label"));

        var consumer = _container.Resolve<Consumer>();

        Assert.AreSame(dependency, consumer.Dependency);
        Assert.AreEqual("label", consumer.Label);
        Assert.AreEqual("named", _container.Resolve<Consumer>(new Parameter("label", "named")).Label);
        Assert.AreSame(_container, _container.Resolve<Holder>().Container);
    }

    [Test]
    public void ResolveWithArgument_HandsArgumentToConstructor()
    {
        _container.RegisterType<IService, Service>();

        var consumer = _container.Resolve<Consumer, string>("argument");
        var both = _container.Resolve<Consumer, string, int>("two", 2);

        Assert.AreEqual("argument", consumer.Label);
        Assert.AreEqual((("two", 2)), (both.Label, both.Count));
    }

    [Test]
    public void LaterRegistration_Wins()
    {
        var first = new Service();
        var second = new Service();
        _container.RegisterConstant<IService>(first);
        _container.RegisterConstant<IService>(second);

        Assert.AreSame(second, _container.Resolve<IService>());
    }

    [Test]
    public void Resolve_Unregistered_Throws()
    {
        Assert.Throws<global::DryIoc.ContainerException>(() => _container.Resolve<IService>());
    }
}
