# Builds the launcher into out/, and beside it the stand-ins it talks to (see README.md).
all: out/Launcher.exe out/bin/aFensavikClient.exe out/libuser32.so

out/Launcher.exe: src/launcher.cs
	mkdir -p $(@D)
	mcs -out:$@ $<

out/bin/aFensavikClient.exe: stubs/cliente.cs
	mkdir -p $(@D)
	mcs -r:System.Windows.Forms.dll -out:$@ $<

out/libuser32.so: stubs/user32.c
	mkdir -p $(@D)
	gcc -shared -fPIC -o $@ $< -lX11 -lXRes

test: all
	xvfb-run -a bash tests/pruebas.sh

.PHONY: all test
