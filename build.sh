#!/bin/sh
# Builds bin/Program.exe from src/MainClass.cs, with the stand-ins of stubs/ in its resource set;
# `./build.sh test` then runs the tests.
set -e
cd "$(dirname "$0")"
app=降車ボタン早押し選手権
# obj/ starts empty: csharp -e exits 0 even when its snippet fails, so no earlier resource set may stand in.
rm -rf obj
mkdir -p obj bin
# The names that MainClass asks its resource set for.
grep -o 'GetObject("[^"]*")' src/MainClass.cs | sed 's/^GetObject("//; s/")$//' > obj/names
while IFS= read -r name; do
	simple=${name%%,*}
	source=stubs/Library.cs
	[ "$simple" != ProduireCore ] || source=stubs/ProduireCore.cs
	mcs -sdk:4.8 -target:library -out:"obj/$simple.dll" "$source"
done < obj/names
csharp -e 'var w = new System.Resources.ResourceWriter("obj/'$app'.PApplication.resources");
foreach (var n in System.IO.File.ReadAllLines("obj/names")) w.AddResource(n, System.IO.File.ReadAllBytes("obj/" + new System.Reflection.AssemblyName(n).Name + ".dll"));
w.Close();'
mcs -sdk:4.8 -target:winexe -out:bin/Program.exe -r:System.Windows.Forms.dll -r:obj/ProduireCore.dll \
	-resource:obj/$app.PApplication.resources -resource:src/$app.rdrx src/MainClass.cs
# Under Mono, loading MainClass loads ProduireCore (the type of its field se) before Resolve is hooked.
cp obj/ProduireCore.dll bin/
if [ "$1" = test ]; then exec sh tests/run.sh; fi
