# Makes the Resource.Layout/Id/... constants with aapt, as Xamarin.Android's build did (Resource.designer.cs).
import glob, os, re, shutil, subprocess, sys
obj = sys.argv[1]
res, gen, names = os.path.join(obj, 'res'), os.path.join(obj, 'gen'), {}
shutil.rmtree(res, True)
for d in os.listdir('Resources'):
    os.makedirs(os.path.join(res, d))
    for f in os.listdir(os.path.join('Resources', d)):
        shutil.copy(os.path.join('Resources', d, f), os.path.join(res, d, f.lower()))
        names[(d, os.path.splitext(f)[0].lower())] = os.path.splitext(f)[0]
os.makedirs(gen, exist_ok=True)
subprocess.check_call(['aapt', 'package', '-f', '-m', '-J', gen, '-M', 'AndroidManifest.xml', '-S', res,
                       '-I', '/usr/share/android-framework-res/framework-res.apk'])
java = open(glob.glob(gen + '/**/R.java', recursive=True)[0]).read()
kinds = {'layout': 'Layout', 'id': 'Id', 'drawable': 'Drawable', 'mipmap': 'Mipmap', 'anim': 'Animation', 'style': 'Style'}
cs = 'namespace com.torvevan.inkstone\n{\n    public partial class Resource\n    {\n'
for k, body in re.findall(r'static final class (\w+) \{(.*?)\}', java, re.S):
    if k in kinds:
        cs += '        public partial class %s\n        {\n' % kinds[k]
        for n, v in re.findall(r'int (\w+)=(0x[0-9a-f]+);', body):
            cs += '            public const int %s = %s;\n' % (names.get((k, n), n), v)
        cs += '        }\n'
cs += '    }\n}\n'
out = os.path.join(obj, 'Resource.aapt.cs')
if not os.path.exists(out) or open(out).read() != cs:
    open(out, 'w').write(cs)
